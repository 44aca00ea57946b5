/*
 * Holds the display data of an inactive plan: identity, text, icon, creation date, tags, documents
 * and task lists. Each setter stores the value and raises a change notice only when it differs
 * from the one held.
 */
using System;
using System.Collections.Generic;

using zenvevan.Models;

namespace zenvevan.ViewModels
{
    public class InactivePlanViewModel : Base.ViewModelBase
    {

        /// <summary>
        /// Id raises only the string-named notice, like Description, Icon, HasDocuments,
        /// CreationDate, DocumentList and the automated task lists; Name, Tags, TasksToShow and
        /// State also raise the expression-based one.
        /// </summary>
        int id;
        string name;
        string description;
        string icon;
        bool hasDocuments;
        DateTime creationDate;
        List<Tag> tags;
        List<Document> documentList;
        /// <summary>
        /// The automated, non-automated and to-show task lists are set independently; nothing here
        /// derives TasksToShow from the other two.
        /// </summary>
        List<TaskBaseViewModel> automatedTasks;
        List<TaskBaseViewModel> nonAutomatedTasks;
        List<TaskBaseViewModel> tasksToShow;
        bool state = default(bool);

        public int Id
        {
            get => id;
            set
            {
                if (id == value)
                {
                    return;
                }

                id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Name
        {
            get => name;
            set
            {
                // The comparison is ordinal, so a change of case alone, such as "plan" to "Plan",
                // counts as a new value and raises notice.
                if (string.Equals(name, value, StringComparison.Ordinal))
                {
                    return;
                }

                name = value;
                OnPropertyChanged("Name");
                RaisePropertyChanged(() => Name);
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }

                description = value;
                OnPropertyChanged("Description");
            }
        }

        public string Icon
        {
            get => icon;
            set
            {
                if (string.Equals(icon, value, StringComparison.Ordinal))
                {
                    return;
                }

                icon = value;
                OnPropertyChanged("Icon");
            }
        }

        public bool HasDocuments
        {
            get => hasDocuments;
            set
            {
                if (hasDocuments == value)
                {
                    return;
                }

                hasDocuments = value;
                OnPropertyChanged("HasDocuments");
            }
        }

        public DateTime CreationDate
        {
            get => creationDate;
            set
            {
                // DateTime.Equals compares ticks only, so two dates at the same instant but with
                // different Kind are treated as equal and no notice is raised.
                if (DateTime.Equals(creationDate, value))
                {
                    return;
                }

                creationDate = value;
                OnPropertyChanged("CreationDate");
            }
        }

        public List<Tag> Tags
        {
            get => tags;
            set
            {
                // Lists are compared by reference: adding to or removing from the list already
                // held raises no notice, and only assigning a different list instance does.
                if (Equals(tags, value))
                {
                    return;
                }

                tags = value;
                OnPropertyChanged("Tags");
                RaisePropertyChanged(() => Tags);
            }
        }

        public List<Document> DocumentList
        {
            get => documentList;
            set
            {
                if (Equals(documentList, value))
                {
                    return;
                }

                documentList = value;
                OnPropertyChanged("DocumentList");
            }
        }

        public List<TaskBaseViewModel> AutomatedTasks
        {
            get => automatedTasks;
            set
            {
                if (Equals(automatedTasks, value))
                {
                    return;
                }

                automatedTasks = value;
                OnPropertyChanged("AutomatedTasks");
            }
        }

        public List<TaskBaseViewModel> NonAutomatedTasks
        {
            get => nonAutomatedTasks;
            set
            {
                if (Equals(nonAutomatedTasks, value))
                {
                    return;
                }

                nonAutomatedTasks = value;
                OnPropertyChanged("NonAutomatedTasks");
            }
        }

        /// <summary>
        /// The list a view shows for this plan; swapping in a different list is what refreshes the
        /// binding.
        /// </summary>
        public List<TaskBaseViewModel> TasksToShow
        {
            get => tasksToShow;
            set
            {
                if (Equals(tasksToShow, value))
                {
                    return;
                }

                tasksToShow = value;
                OnPropertyChanged("TasksToShow");
                RaisePropertyChanged(() => TasksToShow);
            }
        }

        public bool State
        {
            get => state;
            set
            {
                if (state == value)
                {
                    return;
                }

                state = value;
                OnPropertyChanged("State");
                RaisePropertyChanged(() => State);
            }
        }
    }
}
