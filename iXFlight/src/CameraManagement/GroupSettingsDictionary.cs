/*
 * Keeps a shared map, held in a DataEvent, from each group id (stored as its decimal string) to
 * the property ids linked to that group. AddProperty and RemoveProperty edit the map under a lock,
 * write it back, raise PropertyAdded or PropertyRemoved, and retake a snapshot. Changes that
 * arrive through the data event go to HandleDataEvent. It compares the current map with that
 * snapshot, raises one event per added or removed property, and then retakes the snapshot.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using P1Infrastructure.DataEvents;
using P1Infrastructure.Logging;
using PropertyList = System.Collections.Generic.List<string>;
using GroupList = System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>;

namespace iXFlight.CameraManagement
{
    public class GroupSettingsDictionary : IDataEventHandler
        {
            public delegate void PropertyAddedDelegate(int groupId, string propertyId);
            public event PropertyAddedDelegate PropertyAdded = delegate { };
 
            public delegate void PropertyRemovedDelegate(int groupId, string propertyId);
            public event PropertyRemovedDelegate PropertyRemoved = delegate { };
 
            /// <summary>
            /// This lock is static, so every instance shares it while editing its map.
            /// </summary>
            private static object _lock = new object();
            private DataEvent<GroupList> _groupLinkedSettings;
            private DataEventDispatcher _dataEventDispatcher;
            private PropertyList _groupList;
 
            //used to compare old and new values
            private GroupList _oldList = new GroupList();
 
 
            /// <summary>
            /// Subscribes through a DataEventDispatcher that is given the constructing thread's
            /// Dispatcher at Normal priority. It then copies the current map as the baseline for
            /// the first comparison.
            /// </summary>
            public GroupSettingsDictionary(DataEvent<GroupList> dataEvent)
            {
                _groupLinkedSettings = dataEvent;
                _dataEventDispatcher = new DataEventDispatcher(this, Dispatcher.CurrentDispatcher, DispatcherPriority.Normal);
                _groupLinkedSettings.Subscribe(_dataEventDispatcher);
                _oldList = new GroupList(_groupLinkedSettings.Data);
            }
 
 
            public void AddProperty(int groupId, string propertyId)
            {
                HandlePropertyChange(groupId,propertyId,true);
            }
            public void RemoveProperty(int groupId, string propertyId)
            {
                HandlePropertyChange(groupId, propertyId,false);
            }
 
            /// <summary>
            /// The key is the decimal string of groupId, so 7 becomes "7". The stored list itself
            /// is returned, or null when the group has no entry.
            /// </summary>
            public PropertyList? GetProperties(int groupId)
            {
              var   retrievedSettingsDataDictionary = _groupLinkedSettings.Data;
              if (retrievedSettingsDataDictionary.ContainsKey($"{groupId}"))
              {
                  return retrievedSettingsDataDictionary[$"{groupId}"];
              }
              return null;
            }
 
            /// <summary>
            /// Returns the map held by the data event itself, not a copy.
            /// </summary>
            public GroupList GetAllGroups()
            {
                return _groupLinkedSettings.Data;
            }
 
            /// <summary>
            /// Edits the group's list in place, and a missing group first gets a new empty list.
            /// Adding an id that is present, or removing one that is absent, changes nothing. Only
            /// a real change writes the map back to Data, raises the matching event outside the
            /// lock, and retakes the snapshot, so HandleDataEvent later compares against a state
            /// that already includes this change.
            /// </summary>
            private void HandlePropertyChange(int groupId, string propertyId, bool added)
            {
                bool needUpdate = false;
                var retrievedSettingsDataDictionary = _groupLinkedSettings.Data;
                lock (_lock)
                {
                    string key = $"{groupId}";
                    if (retrievedSettingsDataDictionary.ContainsKey(key))
                    {
                        _groupList = retrievedSettingsDataDictionary[key];
                    }
                    else
                    {
                        _groupList = new PropertyList();
                        retrievedSettingsDataDictionary.Add(key, _groupList);
                    }
                    if (added)
                    {
                        if(!_groupList.Contains(propertyId))
                        {
                            _groupList.Add(propertyId);
                            needUpdate = true;
                        }
                    }
                    else
                    {
                        if (_groupList.Contains(propertyId))
                        {
                            _groupList.Remove(propertyId);
                            needUpdate = true;
                        }
                    }
                }
                if (needUpdate)
                {
                    _groupLinkedSettings.Data = retrievedSettingsDataDictionary;
                    if(added)
                        PropertyAdded?.Invoke(groupId,propertyId);
                    else
                        PropertyRemoved?.Invoke(groupId,propertyId);
                    _oldList = new GroupList(_groupLinkedSettings.Data);
                }
 
            }
            /// <summary>
            /// Returns early when the snapshot equals the current map. SequenceEqual compares
            /// entries in enumeration order and compares the List values by reference. Example:
            /// snapshot {"1":[a]} and data {"1":[a,b],"2":[c]} raise PropertyAdded(1,b) and
            /// PropertyAdded(2,c), and no removal.
            /// </summary>
            public void HandleDataEvent(int clientId, DataEventBase dataEvent)
            {
                if (_oldList.SequenceEqual(_groupLinkedSettings.Data))
                {
                    return; 
                }
                //new list with differences dont want to blindly overwrite old dict
                var newProperties = _groupLinkedSettings.Data;

                //iterate over new list, to find newly added values
                //in prop add comparison with old values 
                foreach (string key in newProperties.Keys)
                {
                    try
                    {
                        if (newProperties.TryGetValue(key, out var propertyList))
                        {
                            foreach (var propId in propertyList)
                            {
                                // If the key is not a number, groupKeyInt stays 0, so the events
                                // report group 0.
                                int.TryParse(key,out int groupKeyInt);
                                //handCapture sends "" => we need to filter
                                if (_oldList.Count == 0)
                                {
                                    // With an empty snapshot, every property in the current data
                                    // counts as added.
                                    PropertyAdded?.Invoke(groupKeyInt,propId);
                                    continue;
                                }
                                // A property is added when its group was absent from the snapshot,
                                // or when the group's old list lacked the id.
                                if(!_oldList.TryGetValue(key, out var oldProperties) || !oldProperties.Contains(propId))
                                    PropertyAdded?.Invoke(groupKeyInt,propId);  
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in one group is logged and the loop continues with the next
                        // key.
                        Logger.LogWarning($"Could not update Linked Setting. {ex.Message}");
                    }
                }

                //iterate over old list, to find deleted values               
                foreach (string key in _oldList.Keys)
                {
                    try
                    {
                        if (_oldList.TryGetValue(key, out var propertyList))
                        {
                            foreach (var propId in propertyList)
                            {
                                int.TryParse(key, out int groupKeyInt);
                                //handCapture sends "" => we need to filter
                                if(_groupLinkedSettings.Data.Count == 0)
                                {
                                    // When the current map is empty, every property in the
                                    // snapshot is reported removed.
                                    PropertyRemoved?.Invoke(groupKeyInt, propId);  
                                    continue;
                                }
                                // This mirrors the added check. A removal is reported when the
                                // group has left the current data or no longer lists the id.
                                if (!_groupLinkedSettings.Data.TryGetValue(key, out var currentProperties) || !currentProperties.Contains(propId))
                                    PropertyRemoved?.Invoke(groupKeyInt, propId);
                            }
                        }
                    }
                    catch (Exception ex) {
                        Logger.LogWarning($"Could not update Linked Setting. {ex.Message}");
                    }
                }



                // Copies the current key/list pairs into a new dictionary, which becomes the
                // baseline for the next event.
                _oldList = new GroupList(_groupLinkedSettings.Data);

            }
        }
}
