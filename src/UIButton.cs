/*
 * Menu button that turns pointer events and Rewired action input into click, hold and selection,
 * and shows the result through a GraphicState. Input comes from every player when
 * allowInputFromAllPlayers is set, otherwise from overridePlayerInput or the parent MenuView's
 * player. Selection lives in selected_ and is changed by Select, Deselect or the static list
 * helpers. These fire onSelectedChanged only on a real change, then UpdateState maps the down,
 * hover, selected and interactable state onto the State constants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Rewired;
using ControllerType = Rewired.ControllerType;

public class UIButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler{

	/// <summary>
	/// Indices into GraphicState. Active, ActiveHover and ActiveDown are Normal, Hover and Down
	/// plus 3, and UpdateState picks them while the button is selected.
	/// </summary>
	public const int StateNormal = 0;
	public const int StateHover = 1;
	public const int StateDown = 2;
	public const int StateActive = 3;
	public const int StateActiveHover = 4;
	public const int StateActiveDown = 5;
	public const int StateDisabled = 6;
	public const int StateActiveDisabled = 7;

	/// <summary>
	/// Records what caused the latest Select: action input or a click, pointer hover, or a script
	/// call such as SelectIndex.
	/// </summary>
	public enum SelectedWith{
		Action,
		Hover,
		Script
	}

	private MenuView menu_;

	public bool interactable = true;
	public bool allowInputFromAllPlayers;
	public Player overridePlayerInput;
	public bool ignoreMenuInteractableState;
	public bool clickable = true;
	public bool selectable = true;
	public bool skipMouseHold = true;
	public bool deselectOthers;
	private bool selected_;	
	public bool hoverSelect;
	public bool hoverDeselect;
	public bool clickSelect;
	public bool clickSelectedOnly;

	public float holdTime;
	public UIButton relayClick;
	
	public GraphicState graphicState;
	public Text textElement;
	public Image icon;
	public Image fillImage;

	[ActionIdProperty(typeof(RewiredActions))]
	public int actionId = -1;
	public bool updateActionIcon = true;

	public string tooltip;
	public string id;

	public bool repeat;
	public AnimationCurve repeatInterval = AnimationCurve.Linear( 0, 0.3f, 3, 0.03f );

	public System.Action<UIButton> onClick;
	public System.Action<UIButton> onSelect;
	public System.Action<UIButton> onSelectedChanged;
	/// <summary>
	/// Called on each frame the button is held, with the seconds it was held before that frame.
	/// </summary>
	public System.Action<UIButton, float> onHold;

	[System.NonSerialized]
	public SelectedWith selectedWith;

	private bool hover;
	private bool down;	
	private float timer;

	/// <summary>
	/// Moves selection from the first selected entry to the nearest earlier entry whose object is
	/// active. The scan starts at index 1, so a selected first entry returns false. Any later
	/// selected entry returns true, even when no earlier active entry has a UIButton. The old entry
	/// is deselected only through the new one's deselectOthers.
	/// </summary>
	public static bool SelectPrev( IList<RectTransform> buttons ){
		UIButton candidate = null;
		for( int i = 1; i < buttons.Count; i++ ){			
			candidate = buttons[ i ].GetComponent<UIButton>();

			if( candidate && candidate.isSelected ){
				candidate = null;

				for( int j = i - 1; j >= 0; j-- ){
					if( buttons[j].gameObject.activeSelf ){
						candidate = buttons[j].GetComponent<UIButton>();
						break;
					}
				}
		
				if( candidate ){
					candidate.Select( SelectedWith.Action, false );
				}
			
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Mirror of SelectPrev toward later entries; a selected last entry returns false because the
	/// scan stops one short of the end.
	/// </summary>
	public static bool SelectNext( IList<RectTransform> buttons ){
		UIButton candidate = null;

		for( int i = 0; i < buttons.Count - 1; i++ ){
			candidate = buttons[ i ].GetComponent<UIButton>();

			if( candidate && candidate.isSelected ){
				candidate = null;
				
				for( int j = i + 1; j < buttons.Count; j++ ){
					if( buttons[j].gameObject.activeSelf ){
						candidate = buttons[j].GetComponent<UIButton>();
						break;
					}
				}

				if( candidate ){
					candidate.Select( SelectedWith.Action, false );
				}

				return true;
			}
		}
		return false;
	}

	public static void DeselectAll( IList<RectTransform> buttons ){
		UIButton button = null;
		for( int i = 0; i < buttons.Count; i++ ){			
			button = buttons[ i ].GetComponent<UIButton>();

			if( button && button.isSelected ){
				button.Deselect();
			}
		}
	}

	/// <summary>
	/// Selects the entry at index with SelectedWith.Script and deselects every other selected
	/// entry; an index outside the list only deselects.
	/// </summary>
	public static void SelectIndex( IList<RectTransform> buttons, int index ){
		UIButton button = null;
		for( int i = 0; i < buttons.Count; i++ ){			
			button = buttons[ i ].GetComponent<UIButton>();

			if( button ){
				if( i == index && !button.isSelected ){
					button.Select( SelectedWith.Script );
				}else if( i != index && button.isSelected ){
					button.Deselect();
				}
			}
		}	
	}

	/// <summary>
	/// Returns the first selected index, or -1 when nothing is selected or the list is empty.
	/// </summary>
	public static int SelectedIndex( IList<RectTransform> buttons ){
		UIButton button = null;

		for( int i = 0; i < buttons.Count; i++ ){			
			button = buttons[ i ].GetComponent<UIButton>();

			if( button && button.isSelected ){
				return i;
			}
		}

		return -1;
	}

	public static UIButton GetSelected( IList<RectTransform> buttons ){
		UIButton button = null;

		for( int i = 0; i < buttons.Count; i++ ){			
			button = buttons[ i ].GetComponent<UIButton>();

			if( button && button.isSelected ){
				return button;
			}
		}

		return null;	
	}
	
	public MenuView menu{ get { return menu_ ?? (menu_ = MenuView.GetParent( transform )); } }
	/// <summary>
	/// When all players are allowed this is mainInput; otherwise it is overridePlayerInput, then
	/// the parent menu's player, then null.
	/// </summary>
	public Player input{
		get{
			if( !allowInputFromAllPlayers ){
				return overridePlayerInput ?? ( null == menu ? null : menu.input );
			}else{
				return PlayersManager.mainInput;
			}
		}
	}
	public bool hasMouse{ get {
		if( !allowInputFromAllPlayers ){
			return overridePlayerInput != null ? overridePlayerInput.controllers.hasMouse :
				   null != menu && menu.input != null && menu.input.controllers.hasMouse;
		}else{
			return CInput.playerWithMouseExists;
		}
	}}
	/// <summary>
	/// Falls back to Mouse when there is no player or no active controller yet, so OnPointerEnter
	/// still accepts hover.
	/// </summary>
	public ControllerType lastInputType{ get {
		if( null == input ){
			return ControllerType.Mouse;
		}

		var controller = input.controllers.GetLastActiveController();
		if( null == controller ){
			return ControllerType.Mouse;
		}

		return controller.type;
	}}

	/// <summary>
	/// A button with no parent menu depends only on its own interactable flag.
	/// </summary>
	public bool isInteractable{ get { return interactable && ( null == menu || ignoreMenuInteractableState || menu.isInteractable); }}
	public bool isSelected{
		get{ return selected_; }
		// Select and Deselect write selected_ directly and raise the change event themselves.
		set{
			bool changed = selected_ != value;
			selected_ = value;
			
			if( changed && onSelectedChanged != null ){
				onSelectedChanged( this );
			}
		}		
	}
	public bool isHovered{ get{ return hover; }}
	public bool isPointerDown{ get{ return down; }}

	[System.NonSerialized]
	private RectTransform rectTransform_;
	public RectTransform rectTransform{ get {
		if( null == rectTransform_ ){
			rectTransform_ = GetComponent<RectTransform>();
		}
		return rectTransform_;
	}}

	void OnEnable(){
		// Shows the glyph for actionId's positive direction on the current player's controller,
		// falling back to the database's default icon.
		if( updateActionIcon && actionId > -1 && icon != null ){
			var gl = GlyphDatabase.Instance.GetByInput( input );
			if( gl ){
				var gldata = gl.Get( actionId, Pole.Positive, input );
				if( null != gldata ){
					icon.sprite = gldata.icon;
				}else if( null != gl.defaultIcon ){
					icon.sprite = gl.defaultIcon;	
				}
			}
		}
	}

	/// <summary>
	/// Clears pointer and hold state and redraws instantly, so a re-enabled button shows no stale
	/// hover or pressed look.
	/// </summary>
	void OnDisable(){
		hover = false;
		down = false;
		timer = 0;

		UpdateState( true );
	}
	
	#region PointerEvents
	
	public void OnPointerEnter(PointerEventData eventData){
		if( !hasMouse ){
			return;
		}
		// Hover is ignored while the last input came from a non-mouse controller, so a resting
		// pointer cannot steal gamepad selection.
		if( !isInteractable || lastInputType != ControllerType.Mouse ){
			return;
		}

		hover = true;

		if( selectable && hoverSelect ){
			Select( SelectedWith.Hover );
		}
		
		// Restores the pressed look when a pointer that pressed here and is still held comes back
		// over the button.
		if( eventData.pointerPress == gameObject ){
			down = true;
		}

		UpdateState();
	}

	public void OnPointerExit( PointerEventData eventData ){
		if( !hasMouse ){
			return;
		}

		// Cleared even when not interactable, so hover and press cannot stay stuck after the
		// pointer leaves.
		hover = false;
		down = false;
		
		if( hoverDeselect ){
			Deselect();
		}
		
		UpdateState();
	}
	
	#endregion
	
	void Start(){
		
	}

	void Update(){
		// Skips the whole frame, including the hover clean-up at the end.
		if( Core.skipInputFrame ){
			return;
		}
		if( isInteractable ){
			if( actionId > -1 ){
				if( allowInputFromAllPlayers ){
					if( CInput.GetButtonDown( actionId ) ){
						Click();
					}
				}else{
					if( overridePlayerInput != null ){
						if( overridePlayerInput.GetButtonDown( actionId ) ){
							Click();
						}
					}else if( null != menu && menu.input != null ){
						if( menu.input.GetButtonDown( actionId ) ){
							Click();
						}
					}
				}
			}
		
			if( onHold != null ){
				// Holding means a pointer press on this button or the action button held by the
				// resolved player. The hold timer resets on any frame with no holding, no onHold,
				// or no interactability.
				bool holding = down;
				if( actionId > -1 && !holding ){
					if( allowInputFromAllPlayers ){
						holding = CInput.GetButton( actionId );
					}else{
						if( overridePlayerInput != null ){
							holding = overridePlayerInput.GetButton( actionId );
						}else if( null != menu && menu.input != null ){
							holding = menu.input.GetButton( actionId );
						}
					}
				}

				if( holding ){
					Hold();
				}else{
					timer = 0;
				}
			}else{
				timer = 0;
			}
		}else{
			timer = 0;
		}

		// Drops hover once the player loses its mouse, because OnPointerExit would then ignore the
		// exit.
		if( hover && !hasMouse ){
			hover = false;
			UpdateState();
		}
	}

	/// <summary>
	/// onSelect fires on every call, even when the button is already selected. onSelectedChanged
	/// fires only on a change, after siblings are deselected with the same instant flag when
	/// deselectOthers is set.
	/// </summary>
	public void Select( SelectedWith selectedWith = SelectedWith.Action, bool instant = false ){
		if( !selectable ){
			return;
		}
		this.selectedWith = selectedWith;

		// Holds the previous selected value, which is compared after the change.
		bool changed = this.isSelected;
		this.selected_ = true;

		if( deselectOthers ){
			foreach( Transform sibling in transform.parent ){
				if( sibling != transform ){
					var siblingButton = sibling.GetComponent<UIButton>();
					if( siblingButton ){
						siblingButton.Deselect( instant );
					}
				}
			}
		}
		
		if( changed != this.isSelected && onSelectedChanged != null ){
			onSelectedChanged( this );
		}

		if( onSelect != null ){
			onSelect( this );
		}

		UpdateState( instant );
	}

	public void Deselect( bool instant = false ){
		bool changed = this.isSelected;
		this.selected_ = false;

		if( changed != this.isSelected && onSelectedChanged != null ){
			onSelectedChanged( this );
		}

		UpdateState( instant );
	}

	/// <summary>
	/// With clickSelectedOnly an unselected button ignores the click. With clickSelect it is
	/// selected before onClick runs, and the click is then forwarded to relayClick.
	/// </summary>
	public void Click(){
		if( clickSelectedOnly && !isSelected ){
			return;
		}

		if( !isSelected && clickSelect ){
			Select( SelectedWith.Action );
		}

		if( onClick != null ){
			onClick( this );
		}

		if( null != relayClick ){
			relayClick.Click();
		}
	}

	/// <summary>
	/// onHold gets the time held before this frame, so the first call gets 0; the timer then grows
	/// by unscaled frame time.
	/// </summary>
	private void Hold(){
		if( clickSelectedOnly && !isSelected ){
			timer = 0;
			return;
		}
		if( onHold != null ){
			onHold( this, timer );
		}

		timer += Time.unscaledDeltaTime;
	}

	public void OnPointerDown( PointerEventData eventData ){
		if( !hasMouse ){
			return;
		}
		if( eventData.button != PointerEventData.InputButton.Left ){
			return;
		}
		
		if( !isInteractable || !clickable ){
			return;
		}

		// Sets hover here because OnPointerEnter may have ignored the pointer.
		if( !isSelected ){
			if( selectable && hoverSelect ){
				hover = true;
				Select( SelectedWith.Hover );
			}
		}

		down = true;
		timer = 0;
		UpdateState();
	}

	public void OnPointerUp( PointerEventData eventData ){
		if( !hasMouse ){
			return;
		}
		if( eventData.button != PointerEventData.InputButton.Left ){
			return;
		}

		if( !isInteractable || !clickable ){
			return;
		}
		
		down = false;
		timer = 0;

		// A release outside the button ends the press without clicking or redrawing.
		if( !eventData.hovered.Contains( gameObject ) ){
			return;
		}

		Click();
		UpdateState();
	}
	
	/// <summary>
	/// The order is down, then hover, then normal, each shifted to its Active variant when
	/// selected. Disabled looks are used only when the GraphicState has more than StateDisabled
	/// states and are never instant. With fewer states, a disabled button falls through to these
	/// looks.
	/// </summary>
	public void UpdateState( bool instant = false ){
		if( !graphicState ){
			return;
		}
		
		if( !isInteractable ){
			if( graphicState.stateCount > StateDisabled ){
				graphicState.SetState( isSelected ? StateActiveDisabled : StateDisabled, false );
				return;
			}
		}

		if( down ){
			graphicState.SetState( isSelected ? StateActiveDown : StateDown, instant );
		}else if( hover ){
			graphicState.SetState( isSelected ? StateActiveHover : StateHover, instant );
		}else{
			graphicState.SetState( isSelected ? StateActive : StateNormal, instant );
		}
	}	
}
