/*
 * Eleven screen states numbered 0 to 10; SplashScreen is the default.
 */
using UnityEngine;
using Rewired;

public enum TitleState {
    SplashScreen,
    TitleScreen,
    GameSelect,
    GameMenu,
    InGame,
    PostGame,
    MainMenu,
    Credits,
    PostGameMenu,
    PVPLobby,
    InPVPGame
}
