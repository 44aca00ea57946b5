/*
 * Holds one plan's data as bindable properties: identifiers and text, state, start time, several
 * task counts, task lists and an expand flag. Every setter returns early when the new value equals
 * the old one and otherwise raises a change notification, so assigning the same value never
 * notifies. In the home view model, Tasks feeds the search and status filter, and Id and Icon are
 * read when a task page is opened. IsExpanded is toggled by the group command and copied into each
 * rebuilt group.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class UserPlanViewModel : ViewModelBase
    {
        /// <summary>
        /// Both lists start empty, so a plan with no tasks loops zero times in DoFilter instead of
        /// failing on null.
        /// </summary>
        public UserPlanViewModel()
        {
            Tasks = new List<TaskViewModel>();
            TasksToShow = new List<TaskViewModel>();
        }

        private int id;
        /// <summary>
        /// The home view model passes this Id along with the task id when it opens a task page.
        /// </summary>
        public int Id
        {
            get { return id; }
            set
            {
                if (id == value)
                    return;
                id = value;

                OnPropertyChanged(nameof(Id));
            }
        }

        private int order;
        public int Order
        {
            get { return order; }
            set
            {
                if (order == value)
                    return;
                order = value;

                OnPropertyChanged(nameof(Order));
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                // The ordinal comparison is case-sensitive, so changing "plan" to "Plan" still
                // notifies.
                if (string.Equals(name, value, StringComparison.Ordinal))
                    return;
                name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        private string description;
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                    return;
                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        private string icon;
        public string Icon
        {
            get { return icon; }
            set
            {
                if (string.Equals(icon, value, StringComparison.Ordinal))
                    return;
                icon = value;
                OnPropertyChanged(nameof(Icon));
            }
        }

        private int state;
        public int State
        {
            get { return state; }
            set
            {
                if (state == value)
                    return;
                state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        private string activatedBy;
        public string ActivatedBy
        {
            get { return activatedBy; }
            set
            {
                if (string.Equals(activatedBy, value, StringComparison.Ordinal))
                    return;
                activatedBy = value;
                OnPropertyChanged(nameof(ActivatedBy));
            }
        }

        private bool hasAssitances;
        public bool HasAssistances
        {
            get { return hasAssitances; }
            set
            {
                if (hasAssitances == value)
                    return;
                hasAssitances = value;
                OnPropertyChanged(nameof(HasAssistances));
            }
        }

        private DateTime? startTime;
        public DateTime? StartTime
        {
            get { return startTime; }
            set
            {
                // Equals on nullable DateTime compares values; null to null, or the same instant,
                // returns early.
                if (Equals(startTime, value))
                    return;
                startTime = value;

                OnPropertyChanged(nameof(StartTime));
            }
        }

        /// <summary>
        /// The counts in this class are plain stored values; nothing here derives them from Tasks.
        /// </summary>
        private int totalTasks;
        public int TotalTasks
        {
            get => totalTasks;
            set
            {
                if (totalTasks == value)
                    return;
                totalTasks = value;

                OnPropertyChanged(nameof(TotalTasks));
            }
        }

        private int overdueTasks;
        public int OverdueTasks
        {
            get { return overdueTasks; }
            set
            {
                if (overdueTasks == value)
                    return;
                overdueTasks = value;
                OnPropertyChanged(nameof(OverdueTasks));
            }
        }

        private int needAssitenceTasks;
        public int NeedAssistanceTasks
        {
            get { return needAssitenceTasks; }
            set
            {
                if (needAssitenceTasks == value)
                    return;
                needAssitenceTasks = value;
                OnPropertyChanged(nameof(NeedAssistanceTasks));
            }
        }

        private int inProgressTasks;
        public int InProgressTasks
        {
            get { return inProgressTasks; }
            set
            {
                if (inProgressTasks == value)
                    return;
                inProgressTasks = value;
                OnPropertyChanged(nameof(InProgressTasks));
            }
        }

        private int doneTasks;
        public int DoneTasks
        {
            get { return doneTasks; }
            set
            {
                if (doneTasks == value)
                    return;
                doneTasks = value;
                OnPropertyChanged(nameof(DoneTasks));
            }
        }

        private int toDoTasks;
        public int ToDoTasks
        {
            get { return toDoTasks; }
            set
            {
                if (toDoTasks == value)
                    return;
                toDoTasks = value;
                OnPropertyChanged(nameof(ToDoTasks));
            }
        }

        private List<TaskViewModel> tasks;
        public List<TaskViewModel> Tasks
        {
            get { return tasks; }
            set
            {
                // Equals on a List is reference equality. Assigning another list with the same
                // items notifies, while adding or removing items in the current list raises
                // nothing.
                if (Equals(tasks, value))
                    return;
                tasks = value;

                OnPropertyChanged(nameof(Tasks));
            }
        }

        private List<TaskViewModel> tasksToShow;
        /// <summary>
        /// Nothing in this class fills this list; the constructor only ensures it starts empty
        /// rather than null.
        /// </summary>
        public List<TaskViewModel> TasksToShow
        {
            get { return tasksToShow; }
            set
            {
                if (Equals(tasksToShow, value))
                    return;
                tasksToShow = value;

                OnPropertyChanged(nameof(TasksToShow));
            }
        }

        /// <summary>
        /// Initialized at the field, whereas the constructor sets Tasks and TasksToShow.
        /// </summary>
        private List<string> tasksNames = new List<string>();
        public List<string> TasksNames {
            get { return tasksNames; }
            set
            {
                if (Equals(tasksNames, value))
                    return;
                tasksNames = value;

                OnPropertyChanged(nameof(TasksNames));
            }
        }

        /// <summary>
        /// Defaults to true, which matches PlanGroup's default, so plans start expanded until
        /// toggled.
        /// </summary>
        private bool isExpanded = true;
        public bool IsExpanded {
            get { return isExpanded; }
            set
            {
                if (isExpanded == value)
                    return;
                isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
                this.RaisePropertyChanged(() => IsExpanded);
            }
        }
    }
}
