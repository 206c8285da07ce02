/*
 * Wraps a Project for the project selection screen, exposing its name, folder, dates and flags as
 * bindable properties. On construction it fills the project's created and modified dates from the
 * flight plan folder's file system timestamps. These values are written into the shared Project
 * object; the view model keeps no copies of its own. WasExecuted and StatusMessage write through
 * to Project and raise change notifications, while the other getters read Project directly.
 */
using System;
using System.IO;
using Caliburn.Micro;
using iXFlight.ProjectManagement;


namespace iXFlight.UiSelectProject
{
    class ProjectViewModel:PropertyChangedBase
    {
        public  ProjectViewModel(Project project)
        {
            Project = project;
            UpdateProjectDates();
        }

        /// <summary>
        /// A missing folder and any exception while reading it end in the same state: both dates
        /// become "?" and a status message is set. Dates use the current culture's default DateTime
        /// text.
        /// </summary>
        private void UpdateProjectDates()
        {
           try
           {
               if (!Directory.Exists(Project.FlightPlanFolder))
               {
                   P1Infrastructure.Logging.Logger.LogInformation("Folder does not exists " + Project.FlightPlanFolder);
                   StatusMessage = "Folder Does Not Exists";    
                   Project.DateCreated = "?";
                   Project.DateModified = "?";
               }
               else
               {
                   var di = new DirectoryInfo(Project.FlightPlanFolder);
                   Project.DateCreated = di.CreationTime.ToString();
                   Project.DateModified = di.LastWriteTime.ToString();
                   StatusMessage = "";
               }
           }
               catch (Exception e)
               {
               P1Infrastructure.Logging.Logger.LogInformation("Folder does not exists " + Project.FlightPlanFolder + ". " + e.Message);
               StatusMessage = "Folder Does Not Exists";
               Project.DateCreated = "?";
               Project.DateModified = "?"; 
               }

           // DateCreated and DateModified have no setters because they read straight from Project,
           // so their change must be announced here after Project is updated.
           NotifyOfPropertyChange(nameof(DateCreated));
           NotifyOfPropertyChange(nameof(DateModified));
           NotifyOfPropertyChange(nameof(StatusMessage));
        }
        

        public Project Project { get; }

        public string FlightPlanFolder
        {
            get { return Project.FlightPlanFolder; }
        }

        public string ProjectName
        {
            get { return Project.ProjectName; }
        }

        public string DateCreated
        {
            get { return Project.DateCreated; }
        }

        public string DateModified
        {
            get { return Project.DateModified; }
        }

        public bool WasExecuted
        {
            get
            {
                return Project.WasExecuted;
            }
            set
            {
                // The value is stored on Project, so it outlives this view model for as long as
                // the Project does.
                Project.WasExecuted = value;
                NotifyOfPropertyChange("WasExecuted");
            }
        }

        public bool HasCachedData
        {
            get
            {
                return Project.HasCachedData;
            }
        }

        public string StatusMessage
        {
            get
            {
                return Project.StatusMessage;
            }
            set
            {
                Project.StatusMessage = value;
                NotifyOfPropertyChange("StatusMessage");
            }
        }
        /// <summary>
        /// DateStatusMessageModified and LoadFailed are plain auto-properties that are not backed
        /// by Project.
        /// </summary>
        public string DateStatusMessageModified { get; set; }
        public bool LoadFailed { get; set; }
    }
}
