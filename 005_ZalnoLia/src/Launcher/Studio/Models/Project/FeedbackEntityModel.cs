/*
 * Holds the state of the feedback form: sender email, topic, body text, the attachment list,
 * whether to attach logs, the upload panel's visibility and a file-size label. Each property
 * notifies bindings through SetProperty. The three text fields also raise RefreshButtonState, so a
 * listener can check again whether the form may be sent.
 */
using Launcher.Studio.Common;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Launcher.Studio.Models.Project
{
    public class FeedbackEntityModel : ObservableObject
    {
        /// <summary>
        /// A public delegate field rather than an event, raised with a null sender and empty
        /// EventArgs after each Email, Topic or Content assignment.
        /// </summary>
        public EventHandler RefreshButtonState;

        private string _email = string.Empty;
        private string _topic = string.Empty;
        private string _content = string.Empty;
        private ObservableCollection<AttachmentModel> _attachments = new ObservableCollection<AttachmentModel>();
        /// <summary>
        /// Log attachment starts switched on and the upload panel starts collapsed until other code
        /// changes them.
        /// </summary>
        private bool _isAttachLog = true;
        private Visibility _UploadFilePanel = Visibility.Collapsed;
        private String _textFileSize = "";

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                SetProperty(ref _email, value, nameof(Email));
                // Invoked after SetProperty whatever it decided, so assigning the same text again
                // still fires it; the null-conditional call skips it when no handler is attached.
                RefreshButtonState?.Invoke(null, new EventArgs());
            }
        }

        public string Topic
        {
            get
            {
                return _topic;
            }
            set
            {
                SetProperty(ref _topic, value, nameof(Topic));
                RefreshButtonState?.Invoke(null, new EventArgs());
            }
        }

        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                SetProperty(ref _content, value, nameof(Content));
                RefreshButtonState?.Invoke(null, new EventArgs());
            }
        }

        public ObservableCollection<AttachmentModel> Attachments
        {
            get
            {
                return _attachments;
            }
            set
            {
                // Replacing the collection notifies Attachments; adding or removing items is
                // reported by the collection itself.
                SetProperty(ref _attachments, value, nameof(Attachments));
            }
        }
        public bool IsAttachLog
        {
            get
            {
                return _isAttachLog;
            }
            set
            {
                SetProperty(ref _isAttachLog, value, nameof(IsAttachLog));
            }
        }

        public Visibility UploadFilePanel
        {
            get
            {
                return _UploadFilePanel;
            }
            set
            {
                SetProperty(ref _UploadFilePanel, value, nameof(UploadFilePanel));
            }
        }
        public String TextFileSize
        {
            get
            {
                return _textFileSize;
            }
            set
            {
                SetProperty(ref _textFileSize, value, nameof(TextFileSize));
            }
        }
    }
}
