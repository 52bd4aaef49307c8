/*
 * Holds the annotation canvas state: the element collection, drawing attributes, editing mode,
 * cursor and selection, plus an undo/redo history kept as two lists of AnnotationAction. New
 * actions go through RunAction, which performs them, appends them to the done list and empties the
 * redo list; UnDo and ReDo move the last action between the lists, discarding text-element actions
 * whose text is empty. After each history change UpdateButtonsEnabled raises three bool events
 * that a toolbar uses to enable undo, redo and clear-all. Mouse and touch input from the view is
 * re-raised through events, and a subscription to the shared color selector turns color picks into
 * undoable color actions on the selected element. A lazily created shared instance is exposed
 * through Instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using RenlaVik.AlviLin.Conversation.Utils;
using RenlaVik.AlviLin.Conversation.ViewModels.AnotationToolsViewModels;
using RenlaVik.AlviLin.Infrastructure.Annotation;
using RenlaVik.AlviLin.Infrastructure.AnotationElementsViewModels;
using TestAnn.Common;
using Launcher;
using System.Collections.ObjectModel;

namespace RenlaVik.AlviLin.Conversation.ViewModels
{
    /// <summary>
    /// this is the view model for the annotation on canvas
    /// </summary>
    public class AnotationCanvasViewModel : ObservableObject, IAnotationCanvasControl
    {
        #region Singleton member

        /// <summary>
        /// Backing field for Instance; it is created on first read and is not reset anywhere in
        /// this class.
        /// </summary>
        private static AnotationCanvasViewModel _instance = null;
        #endregion
        #region Private members

        private DrawingAttributes _defaultDrawingAttributes = new DrawingAttributes();
        private EditingMode _editingMode;
        private Cursor _cursor;
        private ObservableCollection<AnnotationElementViewModel> _elements = new ObservableCollection<AnnotationElementViewModel>();
        /// <summary>
        /// Performed actions in order; the last entry is the one UnDo reverts next.
        /// </summary>
        private List<AnnotationAction> _canvasActions = new List<AnnotationAction>();
        /// <summary>
        /// Reverted actions; the last entry is the one ReDo reapplies next. Running any new action
        /// empties this list.
        /// </summary>
        private List<AnnotationAction> _canvasActionsCanceled = new List<AnnotationAction>();
        private AnnotationElementViewModel _selectedValue;

        /// <summary>
        /// Shared selector whose PropertyChanged is handled so that picking a color recolors the
        /// selected element.
        /// </summary>
        ColorSelectorViewModel _colorSelectorViewModel;
        #endregion

        // -------------------------------------------------------------------
        #region Constructors/Destructor

        public AnotationCanvasViewModel()
        {
            // The delete command removes the current selection as an undoable removal through
            // RunAction.
            RemoveObjectCommand = new DelegateCommand(OnCommand_RemoveObject);
            _colorSelectorViewModel = ColorSelectorViewModel.Instance;
            // Subscribed at construction; Activate unsubscribes and then subscribes again, so
            // repeated activation still leaves one handler.
            _colorSelectorViewModel.PropertyChanged += ColorSelectorViewModelOnSelectedColorChanged;
        }

        /// <summary>
        /// Disposing only detaches the color-selector handler; the elements and both history lists
        /// are left as they are. The Disposed flag makes later calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                Cleanup();

                Disposed = true;
            }
        }
        #endregion

        /// <summary>
        /// Initialize the attributes of the viewmodel
        /// </summary>
        ///
        // -------------------------------------------------------------------
        #region Public methods

        public virtual void Activate()
        {
            Initialize();
        }

        /// <summary>
        /// Takes the last reverted action. A text-element action whose text is empty is dropped
        /// from the redo list without being performed, and ReDo calls itself to try the next one;
        /// each call shortens the list, so the recursion ends when a usable action is found or the
        /// list is empty. Example: redo list [pencil, emptyText] drops emptyText, then redoes
        /// pencil.
        /// </summary>
        public void ReDo()
        {            
            if (_canvasActionsCanceled.Count > 0)
            {
                var allowReDo = true;
                var action = _canvasActionsCanceled.Last();

                // The type test matches only actions whose generic argument is exactly
                // TextElementViewModel. An action built by RunAction from an element whose static
                // type is AnnotationElementViewModel, as the remove command passes it, is a
                // different closed type and is not checked here.
                if (action is AnnotationActionElement<TextElementViewModel>)
                {
                    var actionTextElement = action as AnnotationActionElement<TextElementViewModel>;
                    var element = actionTextElement._element;
                    if (string.IsNullOrEmpty(element.Text) )
                    {                      
                        allowReDo = false;
                    }                    
                }
              
                if (allowReDo)
                {
                    // Reapplies the action and returns it to the done list, so it can be undone
                    // again.
                    action.Do();
                    _canvasActions.Add(action);
                    _canvasActionsCanceled.Remove(action);                  
                    UpdateButtonsEnabled();
                }
                else
                {
                    _canvasActionsCanceled.Remove(action);
                    ReDo();
                }
            }
        }

        /// <summary>
        /// Mirror of ReDo: the last performed action is reverted and moved to the redo list, while
        /// an empty-text text action is dropped outright and the next one is tried.
        /// </summary>
        public void UnDo()
        {
            if (_canvasActions.Count > 0)
            {
                var allowUnundo = true;
                var action = _canvasActions.Last();

                if (action is AnnotationActionElement<TextElementViewModel>)
                {
                    var actionTextElement = action as AnnotationActionElement<TextElementViewModel>;
                    var element = actionTextElement._element;
                    if(string.IsNullOrEmpty(element.Text))
                    {
                        allowUnundo = false;
                    }
                }

                if (allowUnundo)
                {
                    action.UnDo();
                    _canvasActions.Remove(action);
                    _canvasActionsCanceled.Add(action);
                    UpdateButtonsEnabled();
                }
                else
                {
                    // The dropped action goes to neither list, so it can no longer be undone or
                    // redone.
                    _canvasActions.Remove(action);
                    UnDo();
                }
            }
        }

        /// <summary>
        /// Wraps the element in an action that gets the element collection by reference, performs
        /// it at once and records it. isAdding is passed through to the action; the remove command
        /// sets it to false.
        /// </summary>
        public void RunAction<T>(T element, bool isAdding = true)  where T: AnnotationElementViewModel
        {         
            AnnotationActionElement<T> action = new AnnotationActionElement<T>(ref _elements, element, isAdding);
            action.Do();
            // Every element action clears the selection; the SelectedValue setter disables the
            // previously selected text element.
            SelectedValue = null;

            _canvasActions.Add(action);
            // A new action invalidates the redo branch, so previously undone actions can no longer
            // be redone.
            _canvasActionsCanceled.Clear();
            
            UpdateButtonsEnabled();
        }

        /// <summary>
        /// Overload for prepared actions such as color changes; unlike the element overload it
        /// leaves the selection alone.
        /// </summary>
        public void RunAction<T>(T action) where T: AnnotationAction
        {            
            action.Do();
        
            _canvasActions.Add(action);
            _canvasActionsCanceled.Clear();

            UpdateButtonsEnabled();
        }

        /// <summary>
        /// Does nothing when the canvas has no elements. Otherwise the redo list is emptied, the
        /// clear-all action runs, and then the done list is emptied too, so the clear itself and
        /// all earlier actions leave the history.
        /// </summary>
        public void OnClearAll()
        {
            if (Elements.Count > 0)
            {
                _canvasActionsCanceled.Clear();

                var action = new AnnotationActionClearAll(ref _elements);

                action.Do();

                _canvasActions.Clear();
                UpdateButtonsEnabled();
            }
        }

        #endregion

        /// <summary>
        /// User clicked the mouse button down
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">event arguments</param>
        ///
        // -------------------------------------------------------------------
        #region Event handling

        public void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The application's drawing hook runs before any MouseDown subscriber sees the press.
            var application = Application.Current as App;

            application.AnnotationCanvas_OnDrawing();
            
            // Input is forwarded unchanged to whoever subscribed; with no subscribers it is
            // ignored. The other mouse and touch handlers below follow the same pattern.
            if (MouseDown != null)
            {
                MouseDown(sender, e);
            }
        }

        /// <summary>
        /// Mouse pointer position is changed over the canvas
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">event arguments</param>
        ///
        // -------------------------------------------------------------------
        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (MouseMove != null)
            {
                MouseMove(sender, e);
            }
        }

        /// <summary>
        /// User clicked the mouse button up
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">event arguments</param>
        ///
        // -------------------------------------------------------------------
        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseUp != null)
            {
                MouseUp(sender, e);
            }
        }

        public void OnTouchDown(object sender, TouchEventArgs e)
        {
            if (TouchDown != null)
            {
                TouchDown(sender, e);
            }
        }

        public void OnTouchMove(object sender, TouchEventArgs e)
        {
            if (TouchMove != null)
            {
                TouchMove(sender, e);
            }
        }

        public void OnTouchUp(object sender, TouchEventArgs e)
        {
            if (TouchUp != null)
            {
                TouchUp(sender, e);
            }
        }

        /// <summary>
        /// User double clicked the annotation element
        /// </summary>
        /// <param name="sender">object sender</param>
        /// <param name="e">event arguments</param>
        ///
        // -------------------------------------------------------------------
        public void OnElementMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (ElementMouseDoubleClick != null)
            {
                ElementMouseDoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Empties the elements and both histories directly, without an action, so nothing here can
        /// be undone. Only the undo and redo flags are raised afterwards, both as false;
        /// HasDrawedElements is not raised.
        /// </summary>
        public void OnDisappearing()
        {
            _elements.Clear();
            _canvasActions.Clear();
            _canvasActionsCanceled.Clear();

            if (UnDoListHasElements != null)
            {
                UnDoListHasElements(this, false);
            }

            if (ReDoListHasElements != null)
            {
                ReDoListHasElements(this, false);
            }
        }

        #endregion

        // -------------------------------------------------------------------
        #region Properties

        public DrawingAttributes DefaultDrawingAttributes
        {
            get
            {
                return _defaultDrawingAttributes;
            }
            set
            {
                SetProperty(ref _defaultDrawingAttributes, value, nameof(DefaultDrawingAttributes));
            }
        }

        public EditingMode EditingMode
        {
            get
            {
                return _editingMode;
            }
            set
            {
                SetProperty(ref _editingMode, value, nameof(EditingMode));
            }
        }

        public ObservableCollection<AnnotationElementViewModel> Elements
        {
            get
            {
                return _elements;
            }
            set
            {
                SetProperty(ref _elements, value, nameof(Elements));
            }
        }

        /// <summary>
        /// When the selection moves away from a text element, that element gets IsEnabled false
        /// before the new value is stored. Reselecting the same element, or selecting while nothing
        /// was selected, skips this.
        /// </summary>
        public AnnotationElementViewModel SelectedValue
        {
            get
            {
                return _selectedValue;
            }
            set
            {
                if (_selectedValue != value && _selectedValue != null)
                {
                    if(_selectedValue is TextElementViewModel)
                    {
                        TextElementViewModel textElement = _selectedValue as TextElementViewModel;
                        textElement.IsEnabled = false;
                    }
                }
                SetProperty(ref _selectedValue, value, nameof(SelectedValue));
            }
        }

        public Cursor Cursor
        {
            get
            {
                return _cursor;
            }
            set
            {
                SetProperty(ref _cursor, value, nameof(Cursor));
            }
        }       
        #endregion

        // -------------------------------------------------------------------
        #region Events

        public event MouseButtonEventHandler MouseDown;
        public event MouseEventHandler MouseMove;
        public event MouseButtonEventHandler MouseUp;
        public event EventHandler<TouchEventArgs> TouchDown;
        public event EventHandler<TouchEventArgs> TouchMove;
        public event EventHandler<TouchEventArgs> TouchUp;
        public event MouseButtonEventHandler ElementMouseDoubleClick;
        public event EventHandler<bool> UnDoListHasElements;
        public event EventHandler<bool> ReDoListHasElements;
        public event EventHandler<bool> HasDrawedElements;

        #endregion

        #region Static methods

        /// <summary>
        /// All view models that use the canvas read this property, so they share one canvas state.
        /// </summary>
        public static AnotationCanvasViewModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AnotationCanvasViewModel();

                return _instance;
            }
        }


        #endregion

        public DelegateCommand RemoveObjectCommand { get; set; }

        #region Private methods

        // -------------------------------------------------------------------
        private void Cleanup()
        {
            // Removing a handler that is not attached has no effect on a .NET event, so Cleanup
            // can run at any time.
            if (_colorSelectorViewModel != null)
                _colorSelectorViewModel.PropertyChanged -= ColorSelectorViewModelOnSelectedColorChanged;
        }
        /// <summary>
        /// Unsubscribing first keeps exactly one handler attached even when Activate is called
        /// repeatedly.
        /// </summary>
        private void Initialize()
        {
            Cleanup();
            if (_colorSelectorViewModel != null)
                _colorSelectorViewModel.PropertyChanged += ColorSelectorViewModelOnSelectedColorChanged;
        }

        /// <summary>
        /// Returns true as soon as it finds an action that is not a text action, or a text action
        /// with non-empty text. A list holding only empty-text actions counts as empty, matching
        /// what UnDo and ReDo would discard. Example: [emptyText, emptyText] gives false;
        /// [emptyText, pencil] gives true.
        /// </summary>
        private bool ReallyHasItem(List<AnnotationAction> actions)
        {
            if (actions.Count > 0)
            {
                foreach (var action in actions)
                {
                    if (action is AnnotationActionElement<TextElementViewModel>)
                    {
                        var actionTextElement = action as AnnotationActionElement<TextElementViewModel>;
                        var element = actionTextElement._element;
                        if (!string.IsNullOrEmpty(element.Text))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Recomputes the three toolbar flags from both histories. Clear-all is reported as
        /// available when either list has a usable action, so after undoing everything it stays
        /// enabled while redo entries remain.
        /// </summary>
        public void UpdateButtonsEnabled()
        {
            var unDo = ReallyHasItem(_canvasActions);
            var reUn = ReallyHasItem(_canvasActionsCanceled);

            if (UnDoListHasElements != null)
            {
                UnDoListHasElements(this, unDo);
            }

            if (ReDoListHasElements != null)
            {
                ReDoListHasElements(this, reUn);
            }

            if (HasDrawedElements != null)
            {
                HasDrawedElements(this, unDo || reUn);
            }
        }

        /// <summary>
        /// Ctrl+Z undoes and Ctrl+Y redoes; the modifier state is read from Keyboard at the time of
        /// the key event, not from the event arguments.
        /// </summary>
        private void OnEvent_AnnotationKeyDow(KeyEventArgs e)
        {
            if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                UnDo();
            }

            if (e.Key == Key.Y && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                ReDo();
            }
        }
        /// <summary>
        /// With nothing selected this does nothing; otherwise the selection is removed as an
        /// undoable action and, through RunAction, deselected.
        /// </summary>
        private void OnCommand_RemoveObject()
        {
            if (_selectedValue == null)
                return;

            RunAction(_selectedValue, false);
        }
        /// <summary>
        /// Reacts only to SelectedColor changes while an element is selected. The selector stores
        /// the old color before notifying, so the action gets both colors and undo can restore the
        /// old one.
        /// </summary>
        private void ColorSelectorViewModelOnSelectedColorChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedColor" &&
                _selectedValue != null &&
                sender is ColorSelectorViewModel)
            {
                var colorSelector = sender as ColorSelectorViewModel;
                RunAction(new AnnotationActionChangeColor(_selectedValue, colorSelector.PreviousSelectedColor, colorSelector.SelectedColor));
            }
        }

        #endregion
    }
}
