/*
 * Represents one selectable mission execution in the post-flight list, with its display time text,
 * parsed log time, folder path and selection flag. The notifying properties go through Set, so
 * bound views see their changes, while FolderPath raises nothing. Clone makes a new instance with
 * the same four values, and the shared comparator orders executions by time.
 */
using Caliburn.Micro;
using VelvaTo.FlightManagement.PostFlight.LogLineParsers;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using BasicLogLineParser = VelvaTo.FlightManagement.PostFlight.LogLineParsers.BasicLogLineParser;

namespace iXFlight.UiPostFlight
{
    public class Execution : PropertyChangedBase
    {
        #region Variables


        private string _timeStr;
        private BasicLogLineParser.Time _time;
        private bool _isSelected;

        #endregion

        public string TimeStr
        {
            get { return _timeStr; }
            set { Set(ref _timeStr, value);}
        }
        
        public BasicLogLineParser.Time Time
        {
            get { return _time; }
            set { Set(ref _time, value); }
        }

        public string FolderPath
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { Set(ref _isSelected, value); }
        }

        static ExecutionComparator _comparator;
        /// <summary>
        /// Created on first access and then reused for every caller.
        /// </summary>
        public static ExecutionComparator Comparator => _comparator ??= new ExecutionComparator();

        public Execution Clone()
        {
            return new Execution { TimeStr = TimeStr, Time = Time, FolderPath = FolderPath, IsSelected = IsSelected};
        }

        public class ExecutionComparator : IComparer<Execution>
        {
            public int Compare([AllowNull] Execution x, [AllowNull] Execution y)
            {
                if (x == null || y == null)
                {
                    return -1;
                }
                // Compares y's time against x's, so a sort puts later times first: x at 10:00 and
                // y at 11:00 give a positive result, placing y before x.
                var op1 = y.Time;
                var time1 = op1.ToDateTime(DateTimeKind.Utc);
                var op2 = x.Time;
                var time2 = op2.ToDateTime(DateTimeKind.Utc);
                return time1.CompareTo(time2);
            }
        }


    }
}
