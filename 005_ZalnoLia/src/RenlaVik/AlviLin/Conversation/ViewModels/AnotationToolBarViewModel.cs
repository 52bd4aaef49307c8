/*
 * Backs the annotation toolbar: commands for undo, redo, clear-all, save, send and tool choice,
 * plus bool properties that enable those buttons. It binds to the shared canvas view model and
 * shared color selector; the canvas's three history events set the undo, redo and clear-all flags,
 * and the undo, redo and clear commands forward to the canvas. Choosing a tool maps a string
 * parameter through a dictionary to an init method that deactivates the current tool, creates a
 * new one, restores remembered size and transparency settings, and activates it on the canvas.
 * Activate, OnDisappearing and Dispose deactivate the held tool.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using RenlaVik.AlviLin.Conversation.Utils;
using RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels;
using TestAnn.Common;

namespace RenlaVik.AlviLin.Conversation.ViewModels
{
    public class AnotationToolBarViewModel : ObservableObject
    {
        #region Private members

        /// <summary>
        /// Same object as AnotationCanvasViewModel.Instance, so every toolbar drives the one shared
        /// canvas.
        /// </summary>
        private AnotationCanvasViewModel _activeAnotationCanvas = null;
        /// <summary>
        /// The tool now receiving canvas input; each init method deactivates it before replacing
        /// it.
        /// </summary>
        private IAnotationCanvasTool _activeTool = null;
        private Window _drawingWindow;
        private ColorSelectorViewModel _colorSelector = null;
        /// <summary>
        /// Maps the string parameters accepted by SetActiveTool to init methods; keys not listed
        /// here are ignored.
        /// </summary>
        IDictionary<string, Action> _toolInitActions = null;


        #endregion

        // -------------------------------------------------------------------
        #region Constructors/Destructor

        public AnotationToolBarViewModel()
        {
            SetActiveTool = new DelegateCommand<object>(OnCommand_SetActiveTool);
            UnDoCommand = new DelegateCommand(OnCommand_UnDo);
            ReDoCommand = new DelegateCommand(OnCommand_ReDo);
            ClearAllCommand = new DelegateCommand(OnCommand_ClearAll);
            SaveCommand = new DelegateCommand(OnCommand_Save);
            SendCommand = new DelegateCommand(OnCommand_Send);

            _activeAnotationCanvas = AnotationCanvasViewModel.Instance;
            _activeTool = null;
            _colorSelector = ColorSelectorViewModel.Instance;

            _toolInitActions = new Dictionary<string, Action>()
            {
                {"Cursor", InitCursor},
                {"Pencil", InitPencil},
                {"Highlight", InitHighlight},
                {"Text", InitText},
                {"Emoji", InitEmoji}
            };         

            // The shared canvas holds references to this toolbar through these handlers until
            // Dispose removes them.
            _activeAnotationCanvas.UnDoListHasElements += UpdateUnDoEnabled;
            _activeAnotationCanvas.ReDoListHasElements += UpdateReDoEnabled;
            _activeAnotationCanvas.HasDrawedElements += UpdateClearAlEnabled;
        }

        /// <summary>
        /// destructor
        /// </summary>
        ~AnotationToolBarViewModel()
        {
            // The finalizer takes the same path as explicit disposal, because Dispose ignores the
            // disposing flag.
            Dispose(false);
        }

        /// <summary>
        /// Detaches the history handlers and deactivates the tool; the Disposed flag stops a second
        /// pass.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {

                _activeAnotationCanvas.UnDoListHasElements -= UpdateUnDoEnabled;
                _activeAnotationCanvas.ReDoListHasElements -= UpdateReDoEnabled;
                _activeAnotationCanvas.HasDrawedElements -= UpdateClearAlEnabled;
                Cleanup();

                Disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Initialize the attributes of the viewmodel
        /// </summary>
        // -------------------------------------------------------------------
        #region Public methods

        public virtual void Activate()
        {
            Initialize();
        }

        /// <summary>
        /// Only deactivates the tool; the canvas history subscriptions stay attached.
        /// </summary>
        public void OnDisappearing()
        {
            Cleanup();
        }

        #endregion

        bool _enableRestoreMainPanel = false;
        public bool EnableRestoreMainPanel
        {
            get
            {
                return _enableRestoreMainPanel;
            }
            set
            {
                SetProperty(ref _enableRestoreMainPanel, value, nameof(EnableRestoreMainPanel));
            }
        }

        // -------------------------------------------------------------------
        #region Properties

        public IAnotationCanvasTool ActiveTool
        {
            get
            {
                return _activeTool;
            }
        }

        public Window DrawingWindow
        {
            get
            {
                return _drawingWindow;
            }
            set
            {
                SetProperty(ref _drawingWindow, value, nameof(DrawingWindow));
            }
        }

        public ColorSelectorViewModel ColorSelector
        {
            get
            {
                return _colorSelector;
            }
        }
        #region Toolbar properties
        bool _isUnDoButtonEnabled;
        bool _isReDoButtonEnabled;
        bool _isClearAllButtonEnabled;
        /// <summary>
        /// Send starts enabled; undo, redo and clear-all stay false until the canvas first reports
        /// its history.
        /// </summary>
        bool _isSendButtonEnabled = true;

        public bool IsUnDoButtonEnabled
        {
            get
            {
                return _isUnDoButtonEnabled;
            }
            set
            {
                SetProperty(ref _isUnDoButtonEnabled, value, nameof(IsUnDoButtonEnabled));
            }
        }
        public bool IsReDoButtonEnabled
        {
            get
            {
                return _isReDoButtonEnabled;
            }
            set
            {
                SetProperty(ref _isReDoButtonEnabled, value, nameof(IsReDoButtonEnabled));
            }
        }

        public bool IsClearAllButtonEnabled
        {
            get
            {
                return _isClearAllButtonEnabled;
            }
            set
            {
                SetProperty(ref _isClearAllButtonEnabled, value, nameof(IsClearAllButtonEnabled));
            }
        }

        public bool IsSendButtonEnabled
        {
            get
            {
                return _isSendButtonEnabled;
            }
            set
            {
                SetProperty(ref _isSendButtonEnabled, value, nameof(IsSendButtonEnabled));
            }
        }


        #endregion
        public DelegateCommand SaveCommand { get; set; }
        public DelegateCommand SendCommand { get; set; }
        public DelegateCommand UnDoCommand { get; set; }
        public DelegateCommand ReDoCommand { get; set; }
        public DelegateCommand ClearAllCommand { get; set; }
        public DelegateCommand<object> SetActiveTool { get; set; }
        #endregion

        /// <summary>
        /// Forgetting the tool after deactivating it keeps the next init from deactivating it a
        /// second time.
        /// </summary>
        private void Cleanup()
        {
            if (_activeTool != null)
            {
                _activeTool.DeactivateTool();
            }
            _activeTool = null;
        }

        // -------------------------------------------------------------------
        private void Initialize()
        {
            Cleanup();
        }


        public AnotationCanvasViewModel ActiveAnotationCanvas
        {
            get
            {
                return _activeAnotationCanvas;
            }
        }

        /// <summary>
        /// The value comes from the canvas's UpdateButtonsEnabled, computed from its undo list.
        /// </summary>
        private void UpdateUnDoEnabled(object sender, bool value)
        {
            IsUnDoButtonEnabled = value;
        }

        private void UpdateReDoEnabled(object sender, bool value)
        {
            IsReDoButtonEnabled = value;
        }

        /// <summary>
        /// True while either history list holds a usable action.
        /// </summary>
        private void UpdateClearAlEnabled(object sender, bool e)
        {
            IsClearAllButtonEnabled = e;
        }

        /// <summary>
        /// The parameter must be a string key, for example "Pencil" runs InitPencil; a non-string
        /// or unknown key does nothing.
        /// </summary>
        private void OnCommand_SetActiveTool(object o)
        {
            if (o is string)
            {
                var key = o as string;
                Action action = null;
                if (_toolInitActions.TryGetValue(key, out action))
                    action?.Invoke();
            }
        }

        private void OnCommand_UnDo()
        {
            ActiveAnotationCanvas.UnDo();
        }

        private void OnCommand_ReDo()
        {
            ActiveAnotationCanvas.ReDo();
        }

        private void OnCommand_ClearAll()
        {
            ActiveAnotationCanvas.OnClearAll();
        }

        private void OnCommand_Save()
        {
            if (DrawingWindow == null)
                return;
        }

        private void OnCommand_Send()
        {
        }

        /// <summary>
        /// Switching to the cursor deactivates the current tool but creates no new one and keeps
        /// the reference, so the next tool switch deactivates it again. Exceptions are swallowed
        /// here, as in every init method.
        /// </summary>
        void InitCursor()
        {
            // Cursor
            try
            {
                if (_activeTool != null)
                {
                    _activeTool.DeactivateTool();

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the current tool with a new emoji tool bound to the shared canvas; a failure
        /// anywhere leaves whatever state was reached.
        /// </summary>
        void InitEmoji()
        {
            // Emoji
            try
            {
                if (_activeTool != null)
                {
                    _activeTool.DeactivateTool();

                }

                _activeTool = new EmojiToolViewModel();

                if (_activeTool != null)
                {
                    _activeTool.ActivateTool(_activeAnotationCanvas);
                }
            }
            catch (Exception)
            {
            }
        }

        void InitText()
        {
            // Text
            try
            {
                if (_activeTool != null)
                {
                    _activeTool.DeactivateTool();

                }

                // The new text tool takes its size from the static remembered value, so the size
                // carries over between activations.
                _activeTool = new TextToolViewModel();

                if (_activeTool is TextToolViewModel textTool)
                    textTool.SelectedSize = TextToolViewModel.PrevSelectedSize;

                if (_activeTool != null)
                {
                    _activeTool.ActivateTool(_activeAnotationCanvas);
                }
            }
            catch (Exception)
            {
            }
        }

        void InitHighlight()
        {
            // Highlighter
            try
            {
                if (_activeTool != null)
                {
                    _activeTool.DeactivateTool();

                }

                // The static tool type is set before the tool is built, so the new tool and the
                // size lookup below both use the marker entry.
                PencilToolViewModel.SelectedToolType = ToolType.ToolTypeMarker;
                _activeTool = new PencilToolViewModel();
                // A remembered size of 0.1 or less counts as unset and the highlighter falls back
                // to 16. Example: no earlier marker size (0) gives 16; a remembered 24 is reused.
                if (PencilToolViewModel.PrevSelectedSize[PencilToolViewModel.SelectedToolType] > 0.1)
                {
                    ((PencilToolViewModel)_activeTool).SelectedSize = PencilToolViewModel.PrevSelectedSize[PencilToolViewModel.SelectedToolType];
                }
                else
                {
                    ((PencilToolViewModel)_activeTool).SelectedSize = 16;
                }

                ((PencilToolViewModel)_activeTool).Transparancy = 0.3f;
                if (_activeTool != null)
                {
                    _activeTool.ActivateTool(_activeAnotationCanvas);
                }
            }
            catch (Exception)
            {
            }
        }

        void InitPencil()
        {
            // Pencil
            try
            {
                if (_activeTool != null)
                {
                    _activeTool.DeactivateTool();

                }

                // Same flow as the highlighter, but with the pencil entry, a fallback size of 2
                // and full opacity instead of 0.3.
                PencilToolViewModel.SelectedToolType = ToolType.ToolTypePencil;

                _activeTool = new PencilToolViewModel();

                if (PencilToolViewModel.PrevSelectedSize[PencilToolViewModel.SelectedToolType] > 0.1)
                {
                    ((PencilToolViewModel)_activeTool).SelectedSize = PencilToolViewModel.PrevSelectedSize[PencilToolViewModel.SelectedToolType];
                }
                else
                {
                    ((PencilToolViewModel)_activeTool).SelectedSize = 2;
                }

                ((PencilToolViewModel)_activeTool).Transparancy = 1;
                if (_activeTool != null)
                {
                    _activeTool.ActivateTool(_activeAnotationCanvas);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
