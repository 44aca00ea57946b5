/*
 * Backs the notification create/edit form and the notification history list.
 * NotificationCreateViewModel validates the title and message, packs an optional image into a
 * document list and sends it to NotifyServices as a new or updated notification. It reports the
 * outcome through Succesful and ErrMessage, and its commands are reached through the Commands
 * table under "Create" and "Update". NotificationHistoryListViewModel keeps a full list and a
 * shown list, and rebuilds the shown one with a case-insensitive title filter whenever Filter
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenvevan.Core.ApiServices;
using zenvevan.Core.Helpers;
using zenvevan.Core.Validations;
using zenvevan.Models;
using zenvevan.Models.Users;
using zenvevan.Resources;
using zenvevan.ViewModels.Base;
using Xamarin.Forms;

namespace zenvevan.ViewModels
{
    public class NotificationCreateViewModel : ViewModelBase
    {

        private int idNotification;
        private bool changeImage;
        private ValidatableObject<string> title;
        private ValidatableObject<string> message;
        /// <summary>
        /// Public field sent with updates alongside IdNotification; it raises no change
        /// notification.
        /// </summary>
        public string Code;
        private bool withResponse;
        /// <summary>
        /// Decides whether the image fields below are packed into a document on create or update.
        /// </summary>
        private bool hasImageToUpload;
        private int documentImageId;
        private string imageUrl;
        /// <summary>
        /// Image data held as a string and sent as the document file's Data.
        /// </summary>
        private string imageToUpload;
        private string imageName;
        private string imageMime;
        private string imageType;
        /// <summary>
        /// Set to true after a successful save or update; neither command sets it back to false.
        /// </summary>
        private bool succesful;
        public int IdNotification
        {
            get { return idNotification; }
            set
            {
                if (idNotification == value) return;
                idNotification = value;
                OnPropertyChanged(nameof(IdNotification));
            }
        }

        public bool ChangeImage
        {
            get { return changeImage; }
            set
            {
                if (changeImage == value) return;
                changeImage = value;
                OnPropertyChanged(nameof(ChangeImage));
            }
        }
        public ValidatableObject<string> Title
        {
            get { return title; }
            set
            {
                if (Equals(title, value)) return;
                title = value;
                OnPropertyChanged(nameof(Title));
                RaisePropertyChanged(() => Title);
            }
        }

        public ValidatableObject<string> Message
        {
            get { return message; }
            set
            {
                if (Equals(message, value)) return;
                message = value;
                OnPropertyChanged(nameof(Message));
                RaisePropertyChanged(() => Message);
            }
        }

        public bool WithResponse
        {
            get { return withResponse; }
            set
            {
                if (withResponse == value) return;
                withResponse = value;
                OnPropertyChanged(nameof(WithResponse));
                RaisePropertyChanged(() => WithResponse);
            }
        }

        public bool HasImageToUpload
        {
            get { return hasImageToUpload; }
            set
            {
                if (hasImageToUpload == value) return;
                hasImageToUpload = value;
                OnPropertyChanged(nameof(HasImageToUpload));
                RaisePropertyChanged(() => HasImageToUpload);
            }
        }

        public int DocumentImageId
        {
            get { return documentImageId; }
            set
            {
                if (documentImageId == value) return;
                documentImageId = value;
                OnPropertyChanged(nameof(DocumentImageId));
            }
        }

        public string ImageUrl
        {
            get { return imageUrl; }
            set
            {
                if (string.Equals(imageUrl, value)) return;
                imageUrl = value;
                OnPropertyChanged(nameof(ImageUrl));
            }
        }

        public string ImageToUpload
        {
            get { return imageToUpload; }
            set
            {
                if (string.Equals(imageToUpload, value)) return;
                imageToUpload = value;
                OnPropertyChanged(nameof(ImageToUpload));
            }
        }

        public string ImageName
        {
            get { return imageName; }
            set
            {
                if (string.Equals(imageName, value)) return;
                imageName = value;
                OnPropertyChanged(nameof(ImageName));
            }
        }

        public string ImageMime
        {
            get { return imageMime; }
            set
            {
                if (string.Equals(imageMime, value)) return;
                imageMime = value;
                OnPropertyChanged(nameof(ImageMime));
            }
        }

        public string ImageType
        {
            get { return imageType; }
            set
            {
                if (string.Equals(imageType, value)) return;
                imageType = value;
                OnPropertyChanged(nameof(ImageType));
            }
        }

        public bool Succesful
        {
            get { return succesful; }
            set
            {
                if (succesful == value) return;
                succesful = value;
                OnPropertyChanged(nameof(Succesful));
                RaisePropertyChanged(() => Succesful);
            }
        }

        public NotificationCreateViewModel()
        {

            Title = new ValidatableObject<string>();
            Message = new ValidatableObject<string>();
            // These assignments replace the objects just set through the properties, without
            // raising notifications. AddValidation then attaches its rules to these field
            // instances, which are the ones Title and Message return and Validate checks.
            title = new ValidatableObject<string>();
            message = new ValidatableObject<string>();
            Succesful = false;
            AddValidation();
            // Views look these commands up by key in the Commands table inherited from the base.
            Commands.Add("Create", new Command(this.CreateCommand));
            Commands.Add("Update", new Command(this.EditCommand));
        }


        public void RefreshProperties()
        {
            // Re-raises the notification without changing the value, so bindings read
            // HasImageToUpload again.
            OnPropertyChanged(nameof(HasImageToUpload));
        }
        private async void CreateCommand()
        {
            if (Validate())
            {
                NotifyServices notifyServices = new NotifyServices();

                List<Document> documents = new List<Document>();

                // At most one document is sent; its File has Id 0 and carries the name, MIME type,
                // extension and data of the image.
                if (HasImageToUpload)
                {
                    documents.Add(new Document { Name = ImageName, CreationDate = DateTime.Now, File = new Models.File { Id = 0, MimeType = ImageMime, Extension = ImageType, Data = ImageToUpload } });
                }

                // The document list is sent empty when there is no image to upload.
                bool isOk = await notifyServices.SaveNotificationAsync(Title.Value, Message.Value, WithResponse, documents);
                // The culture is set after the await, just before the result messages are read
                // from resources.
                AppResources.Culture = Settings.CultureInfo;
                if (isOk)
                {
                    Succesful = true;
                    ErrMessage = AppResources.MessageNotificationCreatedOk;
                }
                else
                {
                    ErrMessage = AppResources.MessageGenericError;
                }
            }
        }

        private async void EditCommand()
        {
            if (Validate())
            {
                NotifyServices notifyServices = new NotifyServices();

                List<Document> documents = new List<Document>();

                if (HasImageToUpload)
                {
                    documents.Add(new Document { Name = ImageName, CreationDate = DateTime.Now, File = new Models.File { Id = 0, MimeType = ImageMime, Extension = ImageType, Data = ImageToUpload } });
                }

                // Sends the same payload as creation, plus IdNotification and Code to identify the
                // notification being edited.
                bool isOk = await notifyServices.UpdateNotificationAsync(IdNotification, Code, Title.Value, Message.Value, WithResponse, documents);
                AppResources.Culture = Settings.CultureInfo;
                if (isOk)
                {
                    Succesful = true;
                    ErrMessage = AppResources.MessageNotificationUpdatedOk;
                }
                else
                {
                    ErrMessage = AppResources.MessageGenericError;
                }
            }
        }

        private bool Validate()
        {
            // The && short-circuits, so when the title fails the message is not validated in this
            // call and shows no message yet.
            bool isValid = (title.Validate() && message.Validate());

            return isValid;
        }

        private void AddValidation()
        {
            AppResources.Culture = Settings.CultureInfo;
            title.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequireTitle });
            message.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = AppResources.RequireMessage });

        }
    }


    public class NotificationHistoryListViewModel : ViewModelBase
    {
        /// <summary>
        /// Set to true directly in the constructor, without a change notification.
        /// </summary>
        private bool showData;
        private string filter;
        private bool isRefreshing;
        private List<NotificationHistoryViewModel> notifications;
        private List<NotificationHistoryViewModel> notificationsToShow;

        public bool ShowData
        {
            get { return showData; }
            set
            {
                if (showData == value) return;
                showData = value;
                OnPropertyChanged(nameof(ShowData));
                RaisePropertyChanged(() => ShowData);
            }
        }
        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                if (string.Equals(filter, value)) return;
                filter = value;
                OnPropertyChanged(nameof(Filter));
                // Filtering runs on every text change, between the two notifications.
                Search();
                RaisePropertyChanged(() => Filter);
            }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                if (isRefreshing == value) return;
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
                RaisePropertyChanged(() => IsRefreshing);
            }
        }
        public List<NotificationHistoryViewModel> Notifications
        {
            get { return notifications; }
            set
            {
                if (Equals(notifications, value)) return;
                notifications = value;
                OnPropertyChanged(nameof(Notifications));
                RaisePropertyChanged(() => Notifications);
            }
        }
        public List<NotificationHistoryViewModel> NotificationsToShow
        {
            get { return notificationsToShow; }
            set
            {
                if (Equals(notificationsToShow, value)) return;
                notificationsToShow = value;
                OnPropertyChanged(nameof(NotificationsToShow));
                RaisePropertyChanged(() => NotificationsToShow);
            }
        }

        /// <summary>
        /// Getter-only, so it is assigned once in the constructor.
        /// </summary>
        public System.Windows.Input.ICommand SearchCommand { get; }
        public NotificationHistoryListViewModel()
        {
            Notifications = new List<NotificationHistoryViewModel>();
            NotificationsToShow = new List<NotificationHistoryViewModel>();
            SearchCommand = new Command(() => Search());
            // The refresh action is reached through the Commands table under "Refresh", while
            // search has its own property.
            Commands.Add("Refresh", new Command(this.RefreshCommand));
            showData = true;
        }

        private void Search()
        {
            IsRefreshing = true;

            // An empty filter shows the same list object as Notifications. Otherwise it builds a
            // new list of entries whose Title contains the filter, ignoring case; for example,
            // "SALE" keeps "Summer sale".
            NotificationsToShow = string.IsNullOrEmpty(Filter) ? Notifications : Notifications.Where(p => p.Title
                    .ToLowerInvariant().Contains(Filter.ToLowerInvariant())).ToList();

            IsRefreshing = false;
        }


        private void RefreshCommand()
        {
            // Clears the filtered view without touching IsRefreshing or Filter. If
            // NotificationsToShow is already Notifications, the reference check raises no
            // notification.
            NotificationsToShow = Notifications;
        }
    }
}
