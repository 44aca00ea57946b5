/*
 * Holds display state for one planned task (time strings, status flags and a list of documents to
 * preview) and raises a change notification whenever one of them changes. After DocumentList is
 * filled, SetMaxAmountOfDocuments splits it into PDFs and other files by name ending. It then
 * appends at most four of them to DocumentsToShow through IncludeDocumentsToSHow, taking both
 * kinds when both exist.
 */
using System.Collections.Generic;
using zenvevan.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using zenvevan.Core.Helpers;
using zenvevan.Resources;
using zenvevan.Models.Constants;

namespace zenvevan.ViewModels
{
    public class PlannedTaskViewModel : TaskBaseViewModel
    {
        #region Fields

        private string _totalTime;
        private string _currentTime;
        private bool _isOverdue;
        private bool _onTime;
        private bool _completed;
        private bool _needAssistance;

        #endregion

        #region Properties

        public string TotalTime
        {
            get => _totalTime;
            set
            {
                // Ordinal comparison skips the notification when the text is unchanged, so bound
                // views are not refreshed for nothing.
                if (string.Equals(_totalTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _totalTime = value;
                OnPropertyChanged(nameof(TotalTime));
            }
        }

        public string CurrentTime
        {
            get => _currentTime;
            set
            {
                if (string.Equals(_currentTime, value, StringComparison.Ordinal))
                {
                    return;
                }

                _currentTime = value;
                OnPropertyChanged(nameof(CurrentTime));
            }
        }

        public bool IsOverdue
        {
            get => _isOverdue;
            set
            {
                // Same guard as the string setters: an unchanged flag raises no notification.
                if (_isOverdue == value)
                {
                    return;
                }

                _isOverdue = value;
                OnPropertyChanged(nameof(IsOverdue));
            }
        }

        public bool OnTime
        {
            get => _onTime;
            set
            {
                if (_onTime == value)
                {
                    return;
                }

                _onTime = value;
                OnPropertyChanged(nameof(OnTime));
            }
        }

        public bool TaskCompleted
        {
            get => _completed;
            set
            {
                if (_completed == value)
                {
                    return;
                }

                _completed = value;
                OnPropertyChanged(nameof(TaskCompleted));
            }
        }

        public bool NeedAssistance
        {
            get => _needAssistance;
            set
            {
                if (_needAssistance == value)
                {
                    return;
                }

                _needAssistance = value;
                OnPropertyChanged(nameof(NeedAssistance));
            }
        }

        public ObservableCollection<Document> DocumentsToShow
        {
            get => _documentsToShow;
            set
            {
                // Equals here compares references, since ObservableCollection does not override
                // it, so a different collection with the same items still notifies.
                if (Equals(_documentsToShow, value))
                {
                    return;
                }

                _documentsToShow = value;
                OnPropertyChanged(nameof(DocumentsToShow));
            }
        }

		 #endregion


        /// <summary>
        /// Initialised at declaration so DocumentsToShow is not null before anything assigns it,
        /// which IncludeDocumentsToSHow depends on.
        /// </summary>
        private ObservableCollection<Document> _documentsToShow = new ObservableCollection<Document>();

        public PlannedTaskViewModel()
        {
            // Every list starts empty, so SetMaxAmountOfDocuments can query DocumentList before
            // real data is assigned.
            AssignedUserList = new List<UserAssignedBaseViewModel>();
            DocumentList = new List<Document>();
            GroupList = new List<GroupViewModel>();
            TagList = new List<string>();
        }

        public void SetMaxAmountOfDocuments()
        {
            // Split by whether Name ends with ApiConstants.PdfExt; the string overload of EndsWith
            // compares case-sensitively under the current culture.
            var pdfDocuments = DocumentList.Where(d => d.Name.EndsWith(ApiConstants.PdfExt)).ToList();

            var otherDocuments = DocumentList.Where(d => !d.Name.EndsWith(ApiConstants.PdfExt)).ToList();
            // Each branch keeps the total at four or fewer and takes at least one of each kind
            // when both exist; for example 5 PDFs and 1 other file reach the fourth branch and
            // show 3 PDFs, then the other file.
            if (pdfDocuments.Count >= 2 && otherDocuments.Count == 0)
            {
                IncludeDocumentsToSHow(pdfDocuments.Take(4));
                return;
            }
            else if (otherDocuments.Count >= 2 && pdfDocuments.Count == 0)
            {
                IncludeDocumentsToSHow(otherDocuments.Take(4));
                return;
            }
            else if (pdfDocuments.Count >= 2 && otherDocuments.Count >= 2)
            {
                IncludeDocumentsToSHow(pdfDocuments.Take(2));
                IncludeDocumentsToSHow(otherDocuments.Take(2));
                return;
            }

            else if (pdfDocuments.Count >= 2 && otherDocuments.Count <= 1)
            {
                // Reached only with exactly one non-PDF, because the zero case was handled by the
                // first branch.
                IncludeDocumentsToSHow(pdfDocuments.Take(3));
                IncludeDocumentsToSHow(otherDocuments.Take(1));
                return;
            }

            else if (otherDocuments.Count >= 2 && pdfDocuments.Count <= 1)
            {
                IncludeDocumentsToSHow(otherDocuments.Take(3));
                IncludeDocumentsToSHow(pdfDocuments.Take(1));
                return;
            }

            else if (pdfDocuments.Count == 1 && otherDocuments.Count == 1)
            {
                // With one of each, the non-PDF is added before the PDF, unlike the other mixed
                // branches where the larger group comes first.
                IncludeDocumentsToSHow(otherDocuments);
                IncludeDocumentsToSHow(pdfDocuments);
                return;
            }
            else if (pdfDocuments.Count == 1 && otherDocuments.Count == 0)
            {
                IncludeDocumentsToSHow(pdfDocuments);
                return;
            }
            else if (otherDocuments.Count == 1 && pdfDocuments.Count== 0)
            {
                IncludeDocumentsToSHow(otherDocuments);
                return;
            }
            // Only the case with no documents at all gets here; the other branches return early
            // and rely on the change events that Add raises on the collection.
            RaisePropertyChanged(() => DocumentsToShow);
        }

        /// <summary>
        /// Appends to the current DocumentsToShow without clearing it, so a second call to
        /// SetMaxAmountOfDocuments adds items after those already shown.
        /// </summary>
        void IncludeDocumentsToSHow(IEnumerable<Document> documents)
        {
            foreach (var item in documents)
            {
                DocumentsToShow.Add(item);
            }
        }
    }
}
