/*
 * Declares two descriptor contracts, one for plain and one for selectable camera properties. Each
 * gives a key, an expression tree selecting the property from an IAppCamera, and a compiled
 * getter, and each can be visited by a property factory.
 */
using System;
using System.Linq.Expressions;
using AppEngine.Contract;
using CaptureEngine.Contract;
using EngineUtils;

namespace iXFlight.CameraManagement
{
    interface IAppCameraPropertyDescriptor<T> : ICanBeVisited<IAppCameraPropertyFactory>
    {
        Expression<Func<IAppCamera, ICameraProperty<T>>> PropertyExpression { get; }
        string Key { get; }
        Func<IAppCamera, ICameraProperty<T>> GetProperty { get; }
    }

    interface IAppSelectableCameraPropertyDescriptor<T> : ICanBeVisited<IAppCameraPropertyFactory>
    {
        Expression<Func<IAppCamera, ISelectableCameraProperty<T>>> PropertyExpression { get; }
        string Key { get; }
        Func<IAppCamera, ISelectableCameraProperty<T>> GetProperty { get; }
    }
}
