/*
 * Holds one notification for binding: text fields, an image URL list, send and creation dates, and
 * flags for image and response. Two display values are derived, ImageUrl from the first list entry
 * and SendDateStr from SendDate, and the setters of their sources announce them as well. Strings
 * are compared ordinally, so a change in letter case alone counts as a change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using zenvevan.Core.Helpers;
using zenvevan.Resources;
using zenvevan.Models.Constants;
using zenvevan.ViewModels.Base;

namespace zenvevan.ViewModels
{
    public class NotificationViewModel : ViewModelBase
    {
        #region Fields

        private int _id;
        private string _title;
        private string _code;
        private string _message;
        private List<string> _image;
        private DateTime? _sendDate;
        private DateTime _creationDate;
        private bool _hasImage;
        private bool _haveResponse;

        #endregion

        #region Properties

        public int Id
        {
            get => _id;
            set
            {
                if (_id == value)
                {
                    return;
                }

                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                if (String.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Code
        {
            get => _code;
            set
            {
                if (String.Equals(_code, value, StringComparison.Ordinal))
                {
                    return;
                }

                _code = value;
                OnPropertyChanged(nameof(Code));
            }
        }

        public string Message
        {
            get => _message;
            set
            {
                if (String.Equals(_message, value, StringComparison.Ordinal))
                {
                    return;
                }

                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>
        /// Reference comparison: assigning a new list notifies even when the contents are equal,
        /// and adding to the current list notifies nothing.
        /// </summary>
        public List<string> Image
        {
            get => _image;
            set
            {
                if (Equals(_image, value))
                {
                    return;
                }

                _image = value;
                // ImageUrl depends on Image, so it is announced along with it.
                OnPropertyChanged(nameof(ImageUrl));
                OnPropertyChanged(nameof(Image));
            }
        }

        public string ImageUrl
        {
            get
            {
                // Returns the first URL, or an empty string when the list is empty. It expects
                // Image to be non-null, which the constructor ensures at the start.
                if (Image.Count > 0)
                {
                    return Image.First();
                }

                return string.Empty;
            }
        }

        public DateTime? SendDate
        {
            get => _sendDate;
            set
            {
                if (Equals(_sendDate, value))
                {
                    return;
                }

                _sendDate = value;
                // SendDateStr is derived from SendDate and is announced with it.
                OnPropertyChanged(nameof(SendDateStr));
                OnPropertyChanged(nameof(SendDate));
            }
        }

        public DateTime CreationDate
        {
            get => _creationDate;
            set
            {
                if (DateTime.Equals(_creationDate, value))
                {
                    return;
                }

                _creationDate = value;
                OnPropertyChanged(nameof(CreationDate));
            }
        }

        public bool HasImage
        {
            get => _hasImage;
            set
            {
                if (_hasImage == value)
                {
                    return;
                }

                _hasImage = value;
                OnPropertyChanged(nameof(HasImage));
            }
        }

        public bool HasResponse
        {
            get => _haveResponse;
            set
            {
                if (_haveResponse == value)
                {
                    return;
                }

                _haveResponse = value;
                OnPropertyChanged(nameof(HasResponse));
            }
        }

        public string SendDateStr
        {
            get
            {
                // The culture is set on every read so the label matches the current user setting.
                AppResources.Culture = Settings.CultureInfo;
                // When SendDate is null, the result is the label followed by a space and nothing
                // else.
                return $"{AppResources.lblSentOn} {SendDate?.ToString(ApiConstants.ShortDateString)}";
            }
        }

        #endregion


        public NotificationViewModel()
        {
            // Starting with an empty list lets ImageUrl return an empty string rather than read a
            // null list.
            Image = new List<string>();
        }
    }
}
