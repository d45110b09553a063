/*
 * Drives a tree of UI menu views that show, hide, fade and block input as a unit. Each view's
 * Start defers to RootInitialize, which initializes the topmost view once; Initialize then
 * instantiates unparented children, picks the first page, hides the others and recurses so each
 * child receives root, parent and slot. On the first Update after initialization, the root runs
 * LateInitialize down the tree to show the chosen page. Show and Hide work on named children, keep
 * the parent's popupQueue, and switch siblings' interactability while a popup is open. Fades run
 * per frame in Update on unscaled time and drive the CanvasGroup alpha.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
public class MenuView : MonoBehaviour
{
	/// <summary>
	/// Returns the root field of the first view Unity finds, so it gives null until that view has
	/// been initialized.
	/// </summary>
	public static MenuView GetRoot()
	{
		MenuView one = Object.FindObjectOfType<MenuView>();
		if ( null != one )
		{
			return one.root;
		}
		return null;
	}
	
	/// <summary>
	/// Walks every ancestor and keeps the last MenuView found, so it returns the topmost one; for
	/// A/B/C that all carry views, calling it on C gives A. If no ancestor has a view, the
	/// transform's own view (possibly null) is returned.
	/// </summary>
	public static MenuView GetRoot(Transform transform)
	{
		MenuView result = transform.GetComponent<MenuView>();
		
		Transform parent = transform.parent;
		while ( null != parent )
		{
			MenuView three = parent.GetComponent<MenuView>();
			if ( null != three )
			{
				result = three;
			}
			parent = parent.parent;
		}
		
		return result;
	}
	/// <summary>
	/// Unlike GetRoot, this stops at the nearest ancestor view and never looks at the transform
	/// itself.
	/// </summary>
	public static MenuView GetParent(Transform transform)
	{
		Transform parent = transform.parent;
		while ( null != parent )
		{
			MenuView one = parent.GetComponent<MenuView>();
			if ( null != one )
			{
				return one;
			}
			parent = parent.parent;
		}
		
		return null;
	}
	/// <summary>
	/// Only direct children are checked, in sibling order; grandchildren are not searched.
	/// </summary>
	public static MenuView[] GetChildren(Transform transform)
	{
		List<MenuView> list = new List<MenuView>();
		
		foreach (Transform t in transform)
		{
			MenuView one = t.GetComponent<MenuView>();
			if ( null != one )
			{
				list.Add(one);
			}
		}
		
		return list.ToArray();
	}
	
	
	public bool isPopupOpen
	{
		get { return popupQueue.Count > 0; }
	}
	public int count
	{
		get { return children.Count; }
	}
	public bool isRoot
	{
		get { return root == this; }
	}
	public bool isVisible
	{
		get { return gameObject.activeSelf; }
	}
	public bool isFullyVisible
	{
		get { return gameObject.activeSelf && !isFading; }
	}
	/// <summary>
	/// Views without a player slot fall back to the main player's input.
	/// </summary>
	public Rewired.Player input
	{
		get
		{
			if ( slot == null )
			{
				return PlayersManager.mainInput;
			}
			return slot.input;
		}
	}
	public bool isFadingIn
	{
		get { return fadeDirection == +1; }
	}
	public bool isFadingOut
	{
		get { return fadeDirection == -1; }
	}
	public bool isFading
	{
		get { return fadeDirection != 0; }
	}
	
	[HideInInspector]
	public MenuView root;
	[HideInInspector]
	public MenuView parent;
	[HideInInspector]
	public List<MenuView> children = new List<MenuView>();
	[HideInInspector]
	public string firstViewName;
	[HideInInspector]
	public int priority;
	[HideInInspector]
	public PlayerSlot slot;
	
	[HideInInspector]
	public Flags flags;
	
	[HideInInspector]
	public float fadeTime;
	[HideInInspector]
	public float fadeValue;
	/// <summary>
	/// Zero when idle, +1 while fading in and -1 while fading out; Update reads it every frame.
	/// </summary>
	int fadeDirection;
	System.Action fadeInCallback;
	System.Action fadeOutCallback;
	
	[HideInInspector]
	public List<MenuView> popupQueue = new List<MenuView>();
	[HideInInspector]
	public bool isInteractable = true;
	
	RectTransform rectTransform_;
	public RectTransform rectTransform
	{
		get
		{ 
			if ( null == rectTransform_ )
			{
				rectTransform_ = GetComponent<RectTransform>();
			}
			return rectTransform_;
		}
	}
	
	CanvasGroup canvasGroup_;
	public CanvasGroup canvasGroup
	{
		get
		{ 
			if ( null == canvasGroup_ )
			{
				canvasGroup_ = GetComponent<CanvasGroup>();
			}
			return canvasGroup_;
		}
	}
	
	void Start()
	{
		RootInitialize();
	}
		
	System.Action LateInitializeEvent;
	bool initialized;
	bool lateInit;
	bool initUpdate;
	/// <summary>
	/// Waits for Initialize, then on the first frame runs the root's LateInitialize once if it has
	/// not yet run. OnUpdate is skipped while fading or non-interactable, but OnBGUpdate always
	/// runs.
	/// </summary>
	protected void Update()
	{
		if ( !initialized )
		{
			return;
		}
		
		if ( !initUpdate )
		{
			initUpdate = true;
			if ( !lateInit && root != null )
			{
				root.LateInitialize();
			}
			OnFirstUpdate();
		}
		
		OnBGUpdate();
		
		if ( fadeDirection != 0 )
		{
			if ( fadeDirection == 1 )
			{
				// Unscaled time keeps fades running when timeScale is 0; with fadeTime 0.5 and a
				// 0.1 s frame, fadeValue rises 0.2 per frame and reaches 1 after five frames.
				fadeValue += Time.unscaledDeltaTime * ( 1.0f / fadeTime );
				if ( fadeValue >= 1.0f )
				{
					fadeDirection = 0;
					if ( fadeInCallback != null )
					{
						fadeInCallback();
						fadeInCallback = null;
					}
					OnFadeInDone();
				}
			}
			else if ( fadeDirection == -1 )
			{
				fadeValue -= Time.unscaledDeltaTime * ( 1.0f / fadeTime );
				if ( fadeValue <= 0.0f )
				{
					fadeDirection = 0;
					// The object is deactivated before the callback and OnFadeOutDone run, so they
					// see it as inactive.
					gameObject.SetActive(false);
					if ( fadeOutCallback != null )
					{
						fadeOutCallback();
						fadeOutCallback = null;
					}
					OnFadeOutDone();
				}
			}
			
			fadeValue = Mathf.Clamp01(fadeValue);
			canvasGroup.alpha = fadeValue;
		}
		
		if ( isInteractable && !isFading )
		{
    		OnUpdate();
		}
	}
	
	/// <summary>
	/// Repeats Initialize's first-page choice but actually shows the page, and on the root it
	/// clears Core.Instance.targetMenu, which Initialize only reads. Recurses into every child.
	/// </summary>
	protected void LateInitialize()
	{
		lateInit = true;
		
		MenuView first = null;
		
		// A pending target menu requested through Core takes precedence over firstViewName, and
		// only the root honours it.
		if ( this == root && !string.IsNullOrEmpty(Core.Instance.targetMenu) )
		{
			first = GetViewByName(Core.Instance.targetMenu);
			Core.Instance.targetMenu = null;
		}
		
		if ( first == null )
		{
			foreach ( var child in children )
			{
				if ( child.name == firstViewName )
				{
					first = child;
					break;
				}
			}
		}
		if ( null == first && this == root )
		{
			Debug.LogError ( "No menu page" );
			return;
		}
		
		if ( GetFlag(Flags.ShowAll) )
		{
			foreach ( var child in children )
			{
				child.Show();
			}
		}
		else
		if ( null != first )
		{
			first.Show();
		}
		
		OnLateInitialize();
		foreach ( var child in children )
		{
			child.LateInitialize();
		}
	}
	public void RootInitialize()
	{
		// Deferred until Core finishes its own setup; the root check means only the first view to
		// get here starts the tree, and Initialize's guard stops repeats.
		Core.CallAfterInit(() =>
		{
			if( null == root )
			{
				GetRoot(transform).Initialize();
			}
		});
	}
	/// <summary>
	/// Runs top-down: the root instantiates its children first, then each view hides non-first
	/// children, sets its starting alpha and passes root, parent and slot to its children before
	/// initializing them. Queued LateInitializeEvent callbacks fire last, after the whole subtree.
	/// </summary>
	public void Initialize()
	{
		if ( initialized ) return;
		initialized = true;
		
		if ( null == root )
		{
			root = GetRoot(transform);
		}
		if ( this == root )
		{
			InstantiateAll();
		}
		
		MenuView first = null;
		
		if ( this == root && !string.IsNullOrEmpty(Core.Instance.targetMenu) )
		{
			first = GetViewByName(Core.Instance.targetMenu);
		}
		
		if ( first == null )
		{
			foreach ( var child in children )
			{
				if ( child.name == firstViewName )
				{
					first = child;
					break;
				}
			}
		}
		if ( null == first && this == root )
		{
			Debug.LogError ( "No menu page" );
			return;
		}
		
		// Manual views leave child visibility as authored, and ShowAll views keep every child
		// shown.
		if ( !GetFlag(Flags.ShowAll) && !GetFlag(Flags.Manual) )
		{
			foreach ( var child in children )
			{
				if ( null == child || child == first ) continue;
				if ( child.isVisible )
				{
					child.Hide();
				}
			}
		}
		
		if ( null != canvasGroup )
		{
			// Views that fade start fully transparent so their first FadeIn rises from zero.
			canvasGroup.alpha = fadeTime > 0 ? 0 : 1;
		}
		
		OnInitialize();
		foreach ( var child in children )
		{
			child.root = root;
			child.parent = this;
			if ( null != slot )
			{
				child.slot = slot;
			}
			child.Initialize();
		}
		
		if ( LateInitializeEvent != null )
		{
			LateInitializeEvent();
		}
	}
	/// <summary>
	/// Callbacks added before initialization run at the end of Initialize, after the subtree is
	/// initialized.
	/// </summary>
	public void CallAfterInitialization ( System.Action callback )
	{
		if ( initialized )
		{
			callback();
		}
		else
		{
			LateInitializeEvent += callback;
		}
	}
	
	/// <summary>
	/// A child entry whose transform has no parent is cloned under this view, keeping its name so
	/// name lookups still match. The clone is placed right after the previous child; if children[1]
	/// sits at sibling index 4, children[2] goes to index 5. Then recurses.
	/// </summary>
	void InstantiateAll()
	{
		for ( int i = 0; i < count; i++ )
		{
			if ( null == children[i].transform.parent )
			{
				string name = children[i].name;
				children[i] = Instantiate<MenuView>(children[i], transform);
				children[i].name = name;
				
				int index = 0;
				if ( i > 0 )
				{
					index = children[i - 1].transform.GetSiblingIndex() + 1;
				}
				
				children[i].transform.SetSiblingIndex(index);
			}
		}
		
		foreach ( var child in children )
		{
			child.InstantiateAll();
		}
	}
	
	/// <summary>
	/// When value is false the flag ends cleared; otherwise it ends set.
	/// </summary>
	public void SetFlag ( Flags flag, bool value )
	{
		if ( !value ) flags &= ~flag;
		flags |= flag;
		if ( !value ) flags &= ~flag;
	}
	public bool GetFlag ( Flags flag )
	{
		return ( flags & flag ) != 0;
	}
	
	public bool Contains ( MenuView view )
	{
		foreach ( var child in children )
		{
			if ( view == child ) return true;
		}
		
		return false;
	}
	public bool Contains ( string name )
	{
		foreach ( var child in children )
		{
			if ( child.name.Equals(name) ) return true;
		}
		
		return false;
	}
	
	public MenuView GetViewByName ( string name )
	{
		foreach ( var child in children )
		{
			// The bool cast skips entries that Unity reports as destroyed or missing.
			if ( (bool)child && child.name.Equals(name) ) return child;
		}
		
		return null;
	}
	public T GetViewByType<T> () where T:MenuView
	{
		foreach ( var child in children )
		{
			if ( child is T ) return (T)child;
		}
		
		return null;
	}
	public T GetParent<T>() where T:MenuView
	{
		if ( null != parent && parent is T )
		{
			return (T)parent;
		}
		
		return null;
	}
	public T GetChild<T>( int index ) where T:MenuView
	{
		return (T)children[index];
	}
	public T[] GetChildren<T>() where T:MenuView
	{
		List<T> children = new List<T>();
		
		foreach ( var child in this.children )
		{
			if ( child is T )
			{
				children.Add((T)child);
			}
		}
		
		return children.ToArray();
	}
	
	void Show_()
	{
		OnShow();
		foreach ( var child in children )
		{
			if ( !gameObject.activeInHierarchy ) continue;
			child.Show_();
		}
	}
	void Hide_()
	{
		foreach ( var child in children )
		{
			child.Hide_();
		}
		OnHide();
	}
	
	/// <summary>
	/// Popups register in the parent's popupQueue, which makes the parent report isPopupOpen.
	/// OnShow runs only if the object is active in the hierarchy after activation.
	/// </summary>
	public void Show( bool instant = false )
	{
		if ( GetFlag(Flags.Popup) )
		{
			parent.popupQueue.Add(this);
		}
		
		gameObject.SetActive(true);
		if ( gameObject.activeInHierarchy )
		{
			Show_();
		}
		FadeIn(instant);
	}
	/// <summary>
	/// HideOthers closes visible siblings not marked KeepOpen; a Popup makes visible non-popup
	/// siblings non-interactable until it closes. The view is shown only if not already active.
	/// </summary>
	public void Show( string menu, bool instant = false )
	{
		MenuView view = GetViewByName(menu);
		if ( null == view )
		{
			Debug.LogError ( "No view '" + menu + "'" );
			return;
		}
		
		if ( view.GetFlag(Flags.HideOthers) )
		{
			foreach ( var child in children )
			{
				if ( child.isVisible && !child.GetFlag(Flags.KeepOpen) )
				{
					child.Hide(instant);
				}
			}
		}
		
		if ( view.GetFlag(Flags.Popup) )
		{
			foreach ( var child in children )
			{
				if ( view == child || !child.isVisible || child.GetFlag(Flags.Popup) )
				{
					continue;
				}
				
				child.SetInteractable(false);
			}
		}
		
		if ( !view.isVisible )
		{
			view.Show(instant);
		}
	}
	
	/// <summary>
	/// The fade-out starts first, and OnHide is called on children before this view. Once the
	/// parent has no popups queued, every non-interactable sibling, this view included, is made
	/// interactable again.
	/// </summary>
	public void Hide( bool instant = false )
	{
		FadeOut(instant);
		
		if ( GetFlag(Flags.Popup) && parent )
		{
			parent.popupQueue.Remove(this);
		}
		
		if ( null != parent && !parent.isPopupOpen )
		{
			foreach ( var child in parent.children )
			{
				if( !child.isInteractable )
				{
					child.SetInteractable(true);
				}
			}
		}
		
		Hide_();
	}
	public void Hide( string menu, bool instant = false )
	{
		MenuView view = GetViewByName(menu);
		if ( null == view )
		{
			Debug.LogError ( "No view '" + menu + "'" );
			return;
		}
		
		if ( view.isVisible )
		{
			view.Hide(instant);
		}
	}
	
	/// <summary>
	/// Applies to the whole subtree, so Update's OnUpdate stops for every descendant too.
	/// </summary>
	public void SetInteractable( bool active )
	{
		isInteractable = active;
		foreach ( var child in children )
		{
			child.SetInteractable(active);
		}
	}
	
	/// <summary>
	/// Without a CanvasGroup, with no fadeTime, or when instant, the view jumps to fully visible
	/// and OnFadeInDone runs at once; otherwise Update animates it.
	/// </summary>
	protected void FadeIn( bool instant = false )
	{
		if ( fadeTime <= 0.0f || null == canvasGroup || instant )
		{
			fadeValue = 1.0f;
			if ( null != canvasGroup )
			{
				canvasGroup.alpha = fadeValue;
			}
			OnFadeInDone();
		}
		else
		{
			fadeDirection = +1;
		}
	}
	/// <summary>
	/// The instant path deactivates the object immediately; the animated path leaves that to Update
	/// when fadeValue reaches zero.
	/// </summary>
	protected void FadeOut( bool instant = false )
	{
		if ( fadeTime <= 0.0f || null == canvasGroup || instant )
		{
			fadeValue = 0.0f;
			if ( null != canvasGroup )
			{
				canvasGroup.alpha = fadeValue;
			}
			gameObject.SetActive(false);
			OnFadeOutDone();
		}
		else
		{
			fadeDirection = -1;
		}
	}
	/// <summary>
	/// Stops the fade where it is: alpha stays at the current fadeValue and no fade callback or
	/// done hook runs.
	/// </summary>
	protected void CancelFade()
	{	
		fadeDirection = 0;
	}
	
	protected virtual void OnInitialize() {}
	protected virtual void OnLateInitialize() {}
	protected virtual void OnShow() {}
	protected virtual void OnHide() {}
	protected virtual void OnBGUpdate() {}
	protected virtual void OnUpdate() {}
	protected virtual void OnFirstUpdate() {}
	protected virtual void OnFadeInDone() {}
	protected virtual void OnFadeOutDone() {}
	
	
	[System.Diagnostics.Conditional("ENABLE_DEBUG")]
	void Log ( string msg ) {}
	
	/// <summary>
	/// Combined bitwise and tested with GetFlag, so a view can carry several at once.
	/// </summary>
	[System.Flags]
	public enum Flags
	{
		None = 0,
		HideOthers = ( 1 << 0 ),
		KeepOpen = ( 1 << 1 ),
		Popup = ( 1 << 2 ),
	
		ShowAll = ( 1 << 4 ),
		Topmost = ( 1 << 5 ),
		Manual = ( 1 << 6 ),
	}
}
