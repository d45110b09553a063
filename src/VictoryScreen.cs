/*
 * On show, deletes the current save when saving is allowed; pressing action 0 loads the credits
 * menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class VictoryScreen : MenuView{

	protected override void OnShow(){
		if( PlayersManager.canSave ){
			SavesManager.DeleteSave( Session.current.save.file, null );
		}
	}

	protected override void OnUpdate(){
		if( input.GetButtonDown( 0 ) ){
			Menu.Load( "credits", null );
		}
	}
}
