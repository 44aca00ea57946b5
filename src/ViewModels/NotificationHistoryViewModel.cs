/*
 * Holds one entry of the notification history for data binding. Each setter returns early when the
 * value is unchanged, and otherwise raises change events. Setters whose fields feed computed
 * properties also raise changes for those properties. This covers ReceivedStr from Received,
 * IsCustomNotification from ActivatedPlan and Task, and AskForResponse from those two plus
 * RequireResponse and HasResponse. Without these extra events, bound views would keep showing
 * stale computed values. The inbox view model reads IsCustomNotification, Task, ActivatedPlan and
 * ReadDate to decide whether to open a response prompt or to navigate to a plan or task page.
 */
using zenvevan.Models.Business;
using zenvevan.Models.Notify;
using zenvevan.Resources;
using System;
using System.Diagnostics.CodeAnalysis;
using zenvevan.Core.Extensions;

namespace zenvevan.ViewModels
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class NotificationHistoryViewModel : Base.ViewModelBase
    {
        private int id;
        private string title;
        private string message;
        private bool hasImage;
        private string imageUrl;
        private DateTime received;
        private bool hasResponse;
        private bool response;
        private bool requireResponse;
        private ActivatedPlan actPlan;
        private NotificationTask notifTask;
        private DateTime? readDate;
        private DateTime sendDate;

        /// <summary>
        /// A notification is custom only when it is linked to neither a plan nor a task. For
        /// example, ActivatedPlan null and Task null gives true, while setting either one gives
        /// false.
        /// </summary>
        public bool IsCustomNotification => ActivatedPlan == null && Task == null;
        /// <summary>
        /// True only for a custom notification that requires an answer and has none yet. For
        /// example, custom, RequireResponse true and HasResponse false gives true, and the value
        /// turns false as soon as HasResponse is set.
        /// </summary>
        public bool AskForResponse => IsCustomNotification && RequireResponse && !HasResponse;

        public int Id
        {
            get => id;
            set
            {
                if (id == value) return;

                id = value;

                OnPropertyChanged(nameof(Id));
            }
        }

        public string Title
        {
            get => title;
            set
            {
                // Ordinal comparison, so a change only in letter case still counts as new and
                // raises a notification.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;

                title = value;

                OnPropertyChanged(nameof(Title));
            }
        }

        public string Message
        {
            get => message;
            set
            {
                if (string.Equals(message, value, StringComparison.Ordinal)) return;

                message = value;

                OnPropertyChanged(nameof(Message));
            }
        }

        public bool HasImage
        {
            get => hasImage;
            set
            {
                if (hasImage == value) return;

                hasImage = value;

                OnPropertyChanged(nameof(HasImage));
            }
        }

        public string ImageUrl
        {
            get => imageUrl;
            set
            {
                if (string.Equals(imageUrl, value, StringComparison.Ordinal)) return;

                imageUrl = value;

                OnPropertyChanged(nameof(ImageUrl));
            }
        }

        public DateTime Received
        {
            get => received;
            set
            {
                // DateTime.Equals compares ticks only, so two values that differ only in Kind
                // count as equal and raise no notification.
                if (DateTime.Equals(received,value)) return;

                received = value;

                // ReceivedStr has no setter and is computed from Received, so it must be notified
                // here or a bound label would keep the old text.
                OnPropertyChanged(nameof(ReceivedStr));
                OnPropertyChanged(nameof(Received));
            }
        }
        /// <summary>
        /// Built from a localized short-date format, a localized joining word and a lowercased
        /// 12-hour time. For example, 14:05 formats as "02:05 pm" where the current culture's PM
        /// designator is "PM".
        /// </summary>
        public string ReceivedStr
        {
            get
            {
                var _pastTime = Received;
                return $"{_pastTime.ToString(AppResources.strDateShortFormat)} {AppResources.txtAt} {_pastTime.ToString("hh:mm tt").ToLowerInvariant()}";
            }
        }

        public bool HasResponse
        {
            get => hasResponse;
            set
            {
                if (hasResponse == value) return;

                hasResponse = value;

                // AskForResponse depends on HasResponse, so it is re-announced whenever the answer
                // state changes.
                OnPropertyChanged(nameof(AskForResponse));
                OnPropertyChanged(nameof(HasResponse));   
            }
        }

        public bool Response
        {
            get => response;
            set
            {
                if (response == value) return;

                response = value;

                OnPropertyChanged(nameof(Response));
            }
        }

        public bool RequireResponse
        {
            get => requireResponse;
            set
            {
                if (requireResponse == value) return;

                requireResponse = value;

                OnPropertyChanged(nameof(AskForResponse));
                OnPropertyChanged(nameof(RequireResponse));
            }
        }

        public ActivatedPlan ActivatedPlan
        {
            get => actPlan;
            set
            {
                // The static Equals handles a null on either side and uses the type's own Equals
                // if it overrides one.
                if (Equals(actPlan, value)) return;

                actPlan = value;

                // Both derived flags depend on whether a plan is set, so both are re-announced
                // before the property itself.
                OnPropertyChanged(nameof(IsCustomNotification));
                OnPropertyChanged(nameof(AskForResponse));
                OnPropertyChanged(nameof(ActivatedPlan));
            }
        }

        public NotificationTask Task
        {
            get => notifTask;
            set
            {
                // Same rule as ActivatedPlan: a change of task can flip IsCustomNotification and
                // AskForResponse.
                if (Equals(notifTask, value)) return;

                notifTask = value;

                OnPropertyChanged(nameof(IsCustomNotification));
                OnPropertyChanged(nameof(AskForResponse));
                OnPropertyChanged(nameof(Task));
            }
        }

        public DateTime? ReadDate
        {
            get => readDate;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against a date as
                // different, so marking an unread item as read always notifies.
                if (Nullable.Equals(readDate, value)) return;

                readDate = value;
                OnPropertyChanged(nameof(ReadDate));
                RaisePropertyChanged(() => ReadDate);
            }
        }

        public DateTime SendDate
        {
            get => sendDate;
            set
            {
                if (DateTime.Equals(sendDate, value)) return;

                sendDate = value;

                OnPropertyChanged(nameof(SendDate));
            }
        }
    }
}
