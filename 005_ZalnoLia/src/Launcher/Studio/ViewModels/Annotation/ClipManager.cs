using Launcher.Studio.Annotation;
using Launcher.Studio.Annotation.Utility;
using Launcher.Studio.Common;
using Launcher.Studio.Models;
using Launcher.Studio.Models.Project;
using Launcher.Studio.Views;
using Launcher.Studio.Views.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Ink;

namespace Launcher.Studio.ViewModels.Annotation
{
    /// <summary>
    /// Keeps one Clip per scene of the project and shows the active one on the canvas:
    /// its strokes, its views (stickies, lower third, videos, shares, images) and its undo/redo history.
    /// </summary>
    public class ClipManager
    {
        private bool m_Replaying = false;
        private double m_Volume = -1;

        /// <summary>
        /// The logo chosen in LowerThirdStyleSelection for the lower third dragged next.
        /// </summary>
        public static string NewLowerThirdLogo;

        public ClipManager(InkPadCanvas inkPad, ProjectEntityModel projectModel)
        {
            InkPad = inkPad;
            projectMode = projectModel;

            InkPad.StrokeAddingOrRemoving += InkPad_StrokeAddingOrRemoving;
            InkPad.ShareViewAddingOrRemoving += InkPad_ElementAddingOrRemoving;
            InkPad.VideoAddingOrRemoving += InkPad_ElementAddingOrRemoving;
            InkPad.AddNewImageEvent += InkPad_ViewsChanged;
            InkPad.AddNewStickyEvent += InkPad_ViewsChanged;
            InkPad.AddNewVideoEvent += InkPad_ViewsChanged;
            InkPad.AddNewShareViewEvent += InkPad_ViewsChanged;
            InkPad.AddNewLowerThirdEvent += InkPad_ViewsChanged;
            InkPad.RemoveIViewEvent += InkPad_ViewsChanged;
        }

        /// <summary>
        /// Raised when the views of the active clip change.
        /// </summary>
        public event EventHandler ViewListChanged;

        public InkPadCanvas InkPad { get; private set; }

        public ProjectEntityModel projectMode { get; private set; }

        public Clip ActiveClip { get; private set; }

        /// <summary>
        /// True while the canvas is being changed to another clip.
        /// </summary>
        public bool IsSwitching { get; private set; }

        public void load()
        {
            Global.Subscribe(OnGlobalEvent);
        }

        public void Unload()
        {
            Global.UnSubscribe(OnGlobalEvent);
        }

        private void OnGlobalEvent(GlobalEventArgs args)
        {
            if (args == null || Global.CurrentProjectID != projectMode.ProjectID)
            {
                return;
            }
            if (args.CommandType == EnumCommandType.AddNewLowerThird)
            {
                LowerThridEntityModel model = args.Parameters as LowerThridEntityModel;
                if (model != null && InkPad.LowerThird == null)
                {
                    model.Logo = NewLowerThirdLogo;
                    model.DefaultWidth = Math.Max(model.width, Global.MinLowerThirdViewWidth);
                    model.DefaultHeight = Global.MinLowerThirdViewHeight;
                    ShowView(new LowerThirdView(model));
                    InkPad.RefreshLayerForLowerThird();
                }
            }
            else if (args.CommandType == EnumCommandType.MoveLayerUp || args.CommandType == EnumCommandType.MovewLayerDown
                || args.CommandType == EnumCommandType.MoveLayerToTop || args.CommandType == EnumCommandType.MoveLayerToBottom
                || args.CommandType == EnumCommandType.DragLayerToIndex || args.CommandType == EnumCommandType.AddBackgroundLayer)
            {
                InkPad.Dispatcher.BeginInvoke(new Action(() => RefreshViewlist()));
            }
        }

        /// <summary>
        /// Keeps the canvas of the active clip in it and shows the clip of the scene.
        /// </summary>
        public void SetActiveClip(Guid sceneID)
        {
            if (ActiveClip != null)
            {
                if (ActiveClip.ID == sceneID)
                {
                    return;
                }
                KeepCanvas(ActiveClip);
                ActiveClip = null;
            }
            IsSwitching = true;
            try
            {
                ClearCanvas();
                Clip clip = projectMode.ClipLst.FirstOrDefault(c => c.ID == sceneID);
                if (clip == null)
                {
                    clip = CreateClips(sceneID);
                }
                ActiveClip = clip;
                ShowClip(clip);
            }
            finally
            {
                IsSwitching = false;
            }
            RaiseViewListChanged();
        }

        /// <summary>
        /// Every scene gets its clip and the clips follow the order of the scenes
        /// (the scene list inserts a duplicated scene's clip at the scene's index).
        /// </summary>
        private Clip CreateClips(Guid sceneID)
        {
            foreach (SceneEntityModel scene in projectMode.SceneLst)
            {
                if (!projectMode.ClipLst.Any(c => c.ID == scene.ID))
                {
                    projectMode.ClipLst.Add(new Clip() { ID = scene.ID });
                }
            }
            List<Guid> order = projectMode.SceneLst.Select(scene => scene.ID).ToList();
            projectMode.ClipLst = projectMode.ClipLst.OrderBy(c => order.Contains(c.ID) ? order.IndexOf(c.ID) : int.MaxValue).ToList();
            Clip clip = projectMode.ClipLst.FirstOrDefault(c => c.ID == sceneID);
            if (clip == null)
            {
                clip = new Clip() { ID = sceneID };
                projectMode.ClipLst.Add(clip);
            }
            return clip;
        }

        /// <summary>
        /// A duplicated scene's clip is inserted after the scene was selected: show it instead of the empty one made then.
        /// Its layers get their own copies of the models (and of the stickies' text), so the copy is edited alone.
        /// </summary>
        public void ReloadActiveClip()
        {
            if (ActiveClip == null)
            {
                return;
            }
            Guid id = ActiveClip.ID;
            Clip inserted = projectMode.ClipLst.FirstOrDefault(c => c.ID == id && c != ActiveClip);
            if (inserted != null)
            {
                inserted.LayerList = inserted.LayerList.Select(layer => new LayerInfo()
                {
                    ViewID = Guid.NewGuid(),
                    TypeOfLayer = layer.TypeOfLayer,
                    IsLock = layer.IsLock,
                    IsVisable = layer.IsVisable,
                    IsShareScreen = layer.IsShareScreen,
                    IsGoogleSlide = layer.IsGoogleSlide,
                    IsGif = layer.IsGif,
                    Description = layer.Description,
                    ViewObject = CopyOfModel(layer.ViewObject)
                }).ToList();
                projectMode.ClipLst.Remove(ActiveClip);
                ActiveClip = null;
                SetActiveClip(id);
            }
        }

        private object CopyOfModel(object model)
        {
            if (model is StickyEntityModel)
            {
                StickyEntityModel sticky = model as StickyEntityModel;
                StickyEntityModel copy = sticky.DeepCopy();
                sticky.SetRelatedProject(projectMode);
                copy.SetRelatedProject(projectMode);
                string textFile = sticky.GetRichTextBoxFilePath();
                if (File.Exists(textFile))
                {
                    string copyFile = copy.GetRichTextBoxFilePath();
                    Directory.CreateDirectory(Path.GetDirectoryName(copyFile));
                    File.Copy(textFile, copyFile, true);
                }
                return copy;
            }
            if (model is LowerThridEntityModel)
            {
                return (model as LowerThridEntityModel).Clone();
            }
            if (model is VideoEntityModel)
            {
                return (model as VideoEntityModel).Clone();
            }
            if (model is ImageEntityModel)
            {
                return (model as ImageEntityModel).Clone();
            }
            if (model is ShareItemEntity)
            {
                return (model as ShareItemEntity).Clone();
            }
            return model;
        }

        /// <summary>
        /// Writes what the canvas shows into the active clip (before saving the project).
        /// </summary>
        public void KeepActiveClip()
        {
            if (ActiveClip != null && !IsSwitching)
            {
                KeepCanvas(ActiveClip);
            }
        }

        public void AddShareView(ShareView view)
        {
            InkPad.AddShareItem(view);
            RefreshViewlist();
        }

        public bool IsScreenExistInActiveClip(string deviceName)
        {
            return InkPad.ShareList.Any(s => s.ShareInfo != null && s.ShareInfo.IsShareScreen && s.ShareInfo.DeviceName == deviceName);
        }

        /// <summary>
        /// Volume of the audio bar (0-10) for the videos of the canvas.
        /// </summary>
        public void SetVideoVolum(double volume)
        {
            m_Volume = volume;
            foreach (VideoView video in InkPad.VideoList)
            {
                video.videoPlayer.Volume = Math.Min(1.0, Math.Max(0.0, volume / 10.0));
            }
        }

        public void ClearrUndoRedo()
        {
            foreach (Clip clip in projectMode.ClipLst)
            {
                clip.ClearUndoRedo();
            }
        }

        public void Undo()
        {
            if (ActiveClip != null && ActiveClip.CanUndo)
            {
                Replay(ActiveClip.UndoExecute(), true);
            }
        }

        public void Redo()
        {
            if (ActiveClip != null && ActiveClip.CanRedo)
            {
                Replay(ActiveClip.RedoExecute(), false);
            }
        }

        private void Replay(UndoRedoItems item, bool undo)
        {
            if (item == null)
            {
                return;
            }
            m_Replaying = true;
            try
            {
                InkPad.CursorAdorner.Hide(true);
                if (item.ItemType == UndoRedoType.AddOrRemove)
                {
                    StrokeCollection toRemove = undo ? item.AddedStrokes : item.RemovedStrokes;
                    StrokeCollection toAdd = undo ? item.RemovedStrokes : item.AddedStrokes;
                    foreach (Stroke stroke in toRemove)
                    {
                        if (InkPad.Strokes.Contains(stroke))
                        {
                            InkPad.Strokes.Remove(stroke);
                        }
                    }
                    foreach (Stroke stroke in toAdd)
                    {
                        if (!InkPad.Strokes.Contains(stroke))
                        {
                            InkPad.Strokes.Add(stroke);
                        }
                    }
                }
                else if (item.ItemType == UndoRedoType.AddOrRemovedItem)
                {
                    RemoveElement(undo ? item.AddedItem : item.RemovedItem);
                    AddElement(undo ? item.RemovedItem : item.AddedItem);
                    RefreshViewlist();
                }
            }
            finally
            {
                m_Replaying = false;
            }
        }

        private void AddElement(UIElement element)
        {
            if (element is ShareView)
            {
                InkPad.AddShareItem(element as ShareView, false, true);
            }
            else if (element is VideoView)
            {
                InkPad.AddVideoItem(element as VideoView, false, true);
                InkPad.AddVideoItemSuccess(element as VideoView, false, true);
            }
        }

        private void RemoveElement(UIElement element)
        {
            if (element is ShareView)
            {
                InkPad.DeleteShareItem(element as ShareView, false);
            }
            else if (element is VideoView)
            {
                InkPad.DeleteVideoItem(element as VideoView, false);
            }
        }

        private void InkPad_StrokeAddingOrRemoving(object sender, StrokeAddingOrRemovingEventArgs e)
        {
            if (!m_Replaying && ActiveClip != null && !e.Cancel)
            {
                ActiveClip.AddToUndolist(new UndoRedoItems(e.AddedStrokes, e.RemovedStrokes));
            }
        }

        private void InkPad_ElementAddingOrRemoving(object sender, OneElementAddingOrRemovingEventArgs e)
        {
            if (!m_Replaying && ActiveClip != null && (e.AddedItem != null || e.RemovedItem != null))
            {
                ActiveClip.AddToUndolist(new UndoRedoItems(e.AddedItem, e.RemovedItem));
            }
            if (!m_Replaying)
            {
                RefreshViewlist();
            }
        }

        private void InkPad_ViewsChanged(object sender, IView e)
        {
            InkPad.Dispatcher.BeginInvoke(new Action(() => RefreshViewlist()));
        }

        private void RefreshViewlist()
        {
            if (ActiveClip != null)
            {
                ActiveClip.Viewlist = InkPad.Children.OfType<IView>().ToList();
                RaiseViewListChanged();
            }
        }

        private void RaiseViewListChanged()
        {
            if (ViewListChanged != null)
            {
                ViewListChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The clip keeps the canvas' strokes and views. With no view left, its saved layers are gone too
        /// (saving rebuilds the layers only from views, and showing the clip again makes views from the layers).
        /// </summary>
        private void KeepCanvas(Clip clip)
        {
            clip.Strokes = InkPad.Strokes;
            clip.Viewlist = InkPad.Children.OfType<IView>().ToList();
            if (clip.Viewlist.Count == 0)
            {
                clip.LayerList.Clear();
            }
            clip.ShareList = new List<ShareView>(InkPad.ShareList);
            clip.VideoList = new List<VideoView>(InkPad.VideoList);
            clip.StickyEntityList = new List<StickyEntityModel>(InkPad.StickyEntityList);
            clip.LowerThird = InkPad.LowerThird;
        }

        private void ClearCanvas()
        {
            InkPad.CursorAdorner.Hide(true);
            InkPad.ClearShareList();
            InkPad.ClearVideoList();
            InkPad.ClearAllViews();
            InkPad.StickyEntityList = new List<StickyEntityModel>();
            if (InkPad.LowerThird != null)
            {
                InkPad.LowerThird = null;
            }
            InkPad.Strokes = new StrokeCollection();
        }

        private void ShowClip(Clip clip)
        {
            InkPad.Strokes = clip.Strokes;
            if (clip.Viewlist.Count == 0 && clip.LayerList.Count > 0)
            {
                foreach (LayerInfo layer in clip.LayerList)
                {
                    try
                    {
                        IView view = CreateView(layer);
                        if (view != null)
                        {
                            view.IsLocked = layer.IsLock;
                            view.IsVisable = layer.IsVisable;
                            view.Description = layer.Description;
                            clip.Viewlist.Add(view);
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LogError("ClipManager CreateView error: " + ex);
                    }
                }
            }
            foreach (IView view in clip.Viewlist)
            {
                ShowView(view);
            }
        }

        private IView CreateView(LayerInfo layer)
        {
            ViewType type;
            if (!Enum.TryParse(layer.TypeOfLayer, out type))
            {
                return null;
            }
            switch (type)
            {
                case ViewType.StickyNoteView:
                case ViewType.TextView:
                    StickyEntityModel sticky = layer.ViewObject as StickyEntityModel;
                    if (sticky == null) return null;
                    sticky.SetRelatedProject(projectMode);
                    InkPad.StickyEntityList.Add(sticky);
                    return InkPad.AddNewSticky(sticky, false, false, false);
                case ViewType.LowerThirdView:
                    LowerThridEntityModel lowerThird = layer.ViewObject as LowerThridEntityModel;
                    return lowerThird == null ? null : new LowerThirdView(lowerThird, false);
                case ViewType.VideoView:
                    VideoEntityModel video = layer.ViewObject as VideoEntityModel;
                    return video == null ? null : new VideoView(InkPad, video);
                case ViewType.ShareView:
                    ShareItemEntity share = layer.ViewObject as ShareItemEntity;
                    if (share == null) return null;
                    ShareView shareView = new ShareView(InkPad, share);
                    if (!share.IsShareScreen)
                    {
                        // the window handle is not saved: find the application's window again
                        shareView.RetryShareApp();
                    }
                    return shareView;
                case ViewType.ImageView:
                    ImageEntityModel image = layer.ViewObject as ImageEntityModel;
                    return image == null ? null : new ImageView(InkPad, image);
                case ViewType.BackgroundView:
                    ImageView background = null;
                    if (layer.ViewObject is ImageEntityModel)
                    {
                        background = new ImageView(InkPad, layer.ViewObject as ImageEntityModel);
                    }
                    else if (layer.ViewObject is string && File.Exists(layer.ViewObject as string))
                    {
                        background = new ImageView(InkPad, layer.ViewObject as string);
                        background.Position = new Point(3, 3);
                    }
                    if (background != null)
                    {
                        background.TypeOfView = ViewType.BackgroundView;
                    }
                    return background;
            }
            return null;
        }

        private void ShowView(IView view)
        {
            UIElement element = view as UIElement;
            if (element == null)
            {
                return;
            }
            if (InkPad.Children.Contains(element))
            {
                // stickies are put on the canvas when they are made
            }
            else if (view is ShareView)
            {
                InkPad.AddShareItem(view as ShareView, false, true);
            }
            else if (view is VideoView)
            {
                VideoView video = view as VideoView;
                InkPad.AddVideoItem(video, false, true);
                InkPad.AddVideoItemSuccess(video, false, true);
                if (m_Volume >= 0)
                {
                    video.videoPlayer.Volume = Math.Min(1.0, m_Volume / 10.0);
                }
            }
            else if (view is LowerThirdView)
            {
                view.Position = (view as LowerThirdView).GetEntityModel().Position;
                InkPad.LowerThird = view as LowerThirdView;
            }
            else
            {
                InkPad.Children.Add(element);
                StickyView sticky = view as StickyView;
                if (sticky != null)
                {
                    InkPad.StickyEntityList.Add(sticky.GetEntityModel());
                }
            }
            element.IsEnabled = !view.IsLocked;
            element.Visibility = view.IsVisable ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
