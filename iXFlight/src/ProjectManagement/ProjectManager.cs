/*
 * Keeps the set of known projects, keyed by the last segment of each flight-plan folder, and
 * persists their folder paths through PostFlightEventGroup.ProjectsPathsList. At construction it
 * restores projects from that list, then imports any entries from a deprecated project list that
 * are not already present. GetProject is the single entry point that creates and registers
 * projects; every change to the dictionary writes the full folder list back. A lock guards lookup,
 * creation, deletion and selection of projects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iXFlight.EventGroups;
using iXFlight.FlightManagement.Logics;
using iXFlight.FlightManagement.Plan;
using iXFlight.FlightPlanManagement;
using P1Infrastructure.Logging;


namespace iXFlight.ProjectManagement
{
    internal class ProjectManager
    {
        private readonly PostFlightEventGroup _postFlightEventGroup;
        /// <summary>
        /// While true, SaveProjectList does nothing. This stops the load phases from rewriting the
        /// persisted list once per project.
        /// </summary>
        private bool _skipSaving;
        private readonly FlightPlanManager _flightPlanManager;
        private readonly object _projectsLock = new();

        public ProjectManager(PostFlightEventGroup postFlightEventGroup, FlightPlanManager flightPlanManager)
        {
            Projects = new Dictionary<string, Project>();
            _postFlightEventGroup = postFlightEventGroup;
            _flightPlanManager = flightPlanManager;
            InitProjectsFromPersistent();
            // Must run after InitProjectsFromPersistent, so deprecated entries whose names already
            // exist are skipped rather than duplicated.
            UpgradeOldProjectsIfNeeded();
        }

        private void InitProjectsFromPersistent()
        {
            _skipSaving = true;
            foreach (var project in _postFlightEventGroup.ProjectsPathsList.Data)
            {
                AddProject(project);
            }
            _skipSaving = false;
        }

        private void UpgradeOldProjectsIfNeeded()
        {
            var oldProjectList = _postFlightEventGroup.DeprecatedProjectList.Data;
            if (!oldProjectList.Any())
                return;

            // All imported projects are persisted together by the single SaveProjectList call
            // after the loop.
            _skipSaving = true;
            foreach (var deprecatedProjectItem in oldProjectList)
            {
                var projectName = Path.GetFileName(deprecatedProjectItem.Folder);
                // Keys are folder names only, so "A\Site7" and "B\Site7" would map to the same
                // project and the second would be ignored.
                if (projectName != null && !Projects.ContainsKey(projectName))
                {
                    AddProject(deprecatedProjectItem.Folder);
                    
                }
            }
            _skipSaving = false;
            SaveProjectList();
        }

        public void AddProject(string flightPlanFolder)
        {
            GetProject(flightPlanFolder);
        }

        /// <summary>
        /// Returns the existing project with the same folder name, or creates, registers and
        /// persists a new one. Returns null when the name is empty, e.g. for a path ending in a
        /// separator such as "D:\plans\".
        /// </summary>
        public Project GetProject(string flightPlanFolder)
        {
            string projectName;
            try
            {
                projectName = Path.GetFileName(flightPlanFolder);
                if (string.IsNullOrEmpty(projectName))
                    throw new Exception("Name is empty");
            }
            catch(Exception ex)
            {
                Logger.LogError("ProjectManager: couldn't get plan name. " + ex.Message);
                return null;
            }

            Project proj;
            lock (_projectsLock)
            {
                if (Projects.ContainsKey(projectName))
                {
                    proj = Projects[projectName];
                }
                else
                {
                    // Creating a Project builds its folders on disk and loads its missions while
                    // the lock is held.
                    proj = new Project(flightPlanFolder, _flightPlanManager);
                    Projects.Add(projectName, proj);
                    SaveProjectList();
                }
            }

            return proj;
        }

        public void DeleteProject(string projectName)
        {
            lock (_projectsLock)
            {
                if (Projects.ContainsKey(projectName))
                {
                    var proj = Projects[projectName];
                    // The flight plan is removed from the manager before the user is asked
                    // anything. The archived documents folder is deleted only if the popup invokes
                    // Project.Cleanup.
                    _flightPlanManager.DeleteFlightPlan(projectName);

                    PopupMessage.ShowYesNo("Wait","Would you like also to remove all archived data?", proj.Cleanup);

                    // The project is removed from the dictionary and the list is saved after the
                    // popup call, whatever the user's answer.
                    Projects.Remove(projectName);

                    SaveProjectList();
                }
            }
        }

        /// <summary>
        /// An unknown name leaves CurrentProject unchanged, with no error.
        /// </summary>
        public void SetCurrentProject(string projectName)
        {
            lock (_projectsLock)
            {
                if (Projects.ContainsKey(projectName))
                {
                    CurrentProject = Projects[projectName];
                }
                    
            }
        }

       

        private void SaveProjectList()
        {
            if (_skipSaving)
                return;

            // Replaces the persisted list with the folder of every registered project; order
            // follows dictionary enumeration.
            _postFlightEventGroup.ProjectsPathsList.Data =
                Projects.Values.Select(project => project.FlightPlanFolder).ToList();
        }

        public Project CurrentProject { get; private set; }
        public Mission CurrentMission { get; set; }

        public Dictionary<string, Project> Projects { get; private set; }

        public FlightPlan GetFlightPlan(string flightPlanFolder)
        {
            return _flightPlanManager.GetFlightPlan(flightPlanFolder);
        }

        public void UpdateFlightPlan(FlightPlan flightPlan)
        {
            _flightPlanManager.UpdateFlightPlan(flightPlan);
        }
    }
}
