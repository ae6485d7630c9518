/*
 * A single process-wide instance tracks the active assay window, project window and project, plus
 * the last focused text or combo box, and rebroadcasts each change as an event. Windows pass
 * themselves to Register. For assay and project windows it hooks Enter, Closed and Disposed. It
 * keeps the main window and hooks its MdiChildActivate, and it routes GotFocus from the text and
 * combo boxes under assay and main windows. Activating an assay window also adopts its parent
 * project window and project. Closing the active window clears its entry and fires the matching
 * events with null. Other forms read the current state through the properties, for example
 * ActiveAssayWindow and MainWindowInstance.
 */
using System;
using FrameworkAssayDesign;
using Telvonix.SequenceFramework.Sequence;

namespace GUIAssayDesign
{
public delegate void AssayWindowHandler(AssayWindow assayWindow, EventArgs e);
public delegate void PrimerListHandler(PrimerSet ps, EventArgs e);
public delegate void AssayWindowSettings(AssayWindow assay, EventArgs e);

internal sealed class SingletonEventManager
{
   #region Events

   public event System.EventHandler FocusedObjectChanged;
   public event AssayHandler ActiveAssayChanged;
   public event ProjectHandler ActiveProjectChanged;
   public event AssayWindowHandler ActiveAssayWindowChanged;
   public event ProjectWindowHandler ActiveProjectWindowChanged;	

   #endregion

   #region Fields
   /// <summary>
   /// Created once when the type initialises; the constructor is private, so this is the only
   /// instance.
   /// </summary>
   public static readonly SingletonEventManager Instance=new SingletonEventManager();
   private CProject activeProject;
   private AssayWindow activeAssayWindow;
   private ProjectWindow activeProjectWindow;

   private object lastFocusedObject;

   private MainWindow mainWindowInstance;

   #endregion
   /// <summary>
   /// constructor
   /// </summary>
   private SingletonEventManager()
   {
      activeProject=null;
      activeAssayWindow=null;
      activeProjectWindow=null;
      mainWindowInstance=null;
   }

   /// <summary>
   /// Registering the same window twice attaches every handler twice, so each event is then handled
   /// twice. Any type other than the three below throws.
   /// </summary>
   public void Register(object window)
   {
      if (window is AssayWindow)
      {
         ((AssayWindow)window).Enter += new System.EventHandler(OnAssayWindowActivated);
         ((AssayWindow)window).Closed+=new System.EventHandler(OnAssayWindowClose);
         ((AssayWindow)window).Disposed+=new System.EventHandler(OnMdiChildActivate);
         ((AssayWindow)window).PrimerView.GotFocus+= new System.EventHandler(OnObjectGotFocus);
         // Only assay and main windows have their inner controls hooked, so focus inside a project
         // window is not tracked.
         RegisterControls((AssayWindow)window);
      }
      else if (window is ProjectWindow)
      {
         ((ProjectWindow)window).Enter += new System.EventHandler(OnProjectWindowActivated);
         ((ProjectWindow)window).Closed += new System.EventHandler(OnProjectWindowClose);
         ((ProjectWindow)window).Disposed += new System.EventHandler(OnMdiChildActivate);
         ((ProjectWindow)window).ProjectObject.ActiveAssayChanged+= new AssayHandler(OnAssayChanged);
      }
      else if (window is MainWindow)
      {
         // OnMdiChildActivate does nothing until the main window has been registered here.
         mainWindowInstance = (MainWindow)window;
         RegisterControls((MainWindow)window);
         ((MainWindow)window).MdiChildActivate += new System.EventHandler(OnMdiChildActivate);
      }
      else
      {
         throw (new Exception("Cannot register "+window.ToString()+". Wrong type"));
      }
   }

   /// <summary>
   /// Iterate all controls recursively in order to route the gotfocus-event.
   /// </summary>
   /// <param name="c">The control at root level</param>
   private void RegisterControls(System.Windows.Forms.Control c)
   {
      System.Windows.Forms.Control.ControlCollection cc=c.Controls;
      // Only controls without children are tested for ComboBox or TextBoxBase. Controls added
      // after registration are not hooked.
      if (cc.Count>0)
      {
         foreach (System.Windows.Forms.Control ch in cc)
         {
            RegisterControls(ch);
         }	
      }
      else
      {
         if ((c is System.Windows.Forms.ComboBox)||(c is System.Windows.Forms.TextBoxBase))
         {
            c.GotFocus+=new System.EventHandler(OnObjectGotFocus);
         }
      }
   }

   private void UnRegisterControls(System.Windows.Forms.Control c)
   {
      System.Windows.Forms.Control.ControlCollection cc=c.Controls;
      if (cc.Count>0)
      {
         foreach (System.Windows.Forms.Control ch in cc)
         {
            UnRegisterControls(ch);
         }	
      }
      else
      {
         if ((c is System.Windows.Forms.ComboBox)||(c is System.Windows.Forms.TextBoxBase))
         {
            // Removal finds the handler because a new delegate to the same method on the same
            // instance compares equal to the one added.
            c.GotFocus-=new System.EventHandler(OnObjectGotFocus);
         }
      }

   }
	
   private void  OnAssayWindowActivated(object sender, EventArgs e)
   {
      // Re-entering the window that is already active fires nothing. A sender that is not an
      // AssayWindow throws.
      if (sender is AssayWindow && activeAssayWindow!=sender)
      {
         AssayWindow win=(AssayWindow)sender;
         activeAssayWindow=win;
         activeProjectWindow=win.ParentProject;
         // ParentProject must be set, or this line throws after activeAssayWindow has already
         // changed.
         activeProject=win.ParentProject.ProjectObject;

         // The events fire in this order: window, assay, project window, project. Handlers of an
         // earlier event can already read the later fields, because all fields are set above.
         if (ActiveAssayWindowChanged!=null)
         {
            ActiveAssayWindowChanged(activeAssayWindow, new EventArgs());
         }
         if (ActiveAssayChanged!=null)
         {
            ActiveAssayChanged(win.AssayObject,new System.EventArgs());
         }
         if (ActiveProjectWindowChanged!=null)
         {
            ActiveProjectWindowChanged(activeProjectWindow, new EventArgs());
         }
         if (ActiveProjectChanged!=null)
         {
            ActiveProjectChanged(activeProject,new System.EventArgs());
         }
      }
      else if (!(sender is AssayWindow))
      {
         throw (new Exception("Wrong indata to event OnAssayWindowActivated"));
      }	
   }

   /// <summary>
   /// Mono raises no Enter on an MDI child that becomes active, and nothing at all for the one
   /// it activates when a child closes; the parent's MdiChildActivate and each child's Disposed
   /// pass the active child on to the same handler its Enter has.
   /// </summary>
   private void OnMdiChildActivate(object sender, EventArgs e)
   {
      if (mainWindowInstance==null)
         return;
      // When no child is active, or the active child is neither window type, nothing happens.
      System.Windows.Forms.Form child=mainWindowInstance.ActiveMdiChild;
      if (child is AssayWindow)
         OnAssayWindowActivated(child, e);
      else if (child is ProjectWindow)
         OnProjectWindowActivated(child, e);
   }

   /// <summary>
   /// Under Mono a control touched from the analysis or batch thread breaks its window, so an
   /// assay event raised there is posted to the thread of control c instead. True when it was
   /// posted: the handler then returns and runs again on that thread.
   /// </summary>
   public static bool PostToOwnThread(System.Windows.Forms.Control c, Delegate handler, params object[] args)
   {
      // On the control's own thread this returns false, and the caller goes on inline. BeginInvoke
      // below queues the call without waiting for it.
      if (!c.InvokeRequired)
         return false;
      c.BeginInvoke(handler, args);
      return true;
   }

   private void OnAssayWindowClose(object sender, EventArgs e)
   {
      if (sender is AssayWindow)
      {
         AssayWindow win=(AssayWindow)sender;
         if (sender!=null)
         {
            // Disposed stays hooked, so after the close OnMdiChildActivate still hands the newly
            // active child on.
            win.Enter-=new System.EventHandler(OnAssayWindowActivated);
            win.Closed-=new System.EventHandler(OnAssayWindowClose);
            UnRegisterControls(win); 
         }
         // This is cleared only when the active assay window closed. The active project window and project
         // are left as they are.
         if (activeAssayWindow==win)
         {
            // The active project window and project keep their values. Listeners get null for both
            // the window and the assay.
            activeAssayWindow=null;
            
            if (ActiveAssayWindowChanged!=null)
            {
               ActiveAssayWindowChanged(null, new EventArgs());
            }
            if (ActiveAssayChanged!=null)
            {
               ActiveAssayChanged(null,new System.EventArgs());
            }
         }
      }
   }

   private void  OnProjectWindowActivated(object sender, EventArgs e)
   {
      if (sender is ProjectWindow && this.ActiveProjectWindow!=sender)
      {
         ProjectWindow win=(ProjectWindow)sender;
         activeProjectWindow=win;
         activeProject=win.ProjectObject;
         if (ActiveProjectWindowChanged!=null)
         {
            ActiveProjectWindowChanged(activeProjectWindow, new EventArgs());
         }
         if (ActiveProjectChanged!=null)
         {
            ActiveProjectChanged(activeProject,new System.EventArgs());
         }
      }
      else if (!(sender is ProjectWindow))
      {
         throw (new Exception("Wrong indata to event OnProjectWindowActivated"));
      }	
   }

   private void OnProjectWindowClose(object sender, EventArgs e)
   {
      ((ProjectWindow)sender).Enter-=new System.EventHandler(OnProjectWindowActivated);
      ((ProjectWindow)sender).Closed-=new System.EventHandler(OnProjectWindowClose);
      ((ProjectWindow)sender).ProjectObject.ActiveAssayChanged-=new AssayHandler(OnAssayChanged);
      // Closing another project window leaves the active one as it is.
      if (activeProjectWindow!=sender)
         return;

      // activeAssayWindow is not cleared here, although listeners are told the active assay is now
      // null.
      activeProjectWindow=null;
      activeProject=null;
      if (ActiveProjectWindowChanged!=null)
      {
         ActiveProjectWindowChanged(activeProjectWindow, new EventArgs());
      }
      if (ActiveProjectChanged!=null)
      {
         ActiveProjectChanged(activeProject,new System.EventArgs());
      }
      if (ActiveAssayChanged!=null)
      {
         ActiveAssayChanged(null, new EventArgs());
      }
   }

   /// <summary>
   /// Every registered project forwards its assay changes here, active or not, and each one is
   /// rebroadcast unconditionally.
   /// </summary>
   public void OnAssayChanged(CAssay assay, EventArgs e)
   {
      if (ActiveAssayChanged!=null)
      {
         ActiveAssayChanged(assay, new EventArgs());
      }
   }

   public void OnProjectChanged(CProject project, EventArgs e)
   {
      // Fires only on a real change; null is accepted as a project.
      if (this.activeProject!=project)
      {
         activeProject=project;

         if (ActiveProjectChanged!=null)
         {
            ActiveProjectChanged(project,new System.EventArgs());
         }
      }
   }

   public void OnObjectGotFocus(Object o, System.EventArgs e)
   {
      // Records the sender, which is a text or combo box for every handler hooked in this class.
      this.lastFocusedObject=o;
      if (FocusedObjectChanged!=null)
      {
         FocusedObjectChanged(o,System.EventArgs.Empty);
      }
   }

   #region Properties

   public AssayWindow ActiveAssayWindow 
   {
      get { return activeAssayWindow; }
   }

   public ProjectWindow ActiveProjectWindow 
   {
      get { return activeProjectWindow; }
   }

   public MainWindow MainWindowInstance
   {
      get { return mainWindowInstance; }
   }

   public object LastFocusedObject
   {
      get{return lastFocusedObject;}
   }

   #endregion

}
}
