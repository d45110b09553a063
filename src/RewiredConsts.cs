namespace RewiredConsts
{
	/// <summary>
	/// Action ids under the names the player controller and the save menu use; the ids are
	/// RewiredActions'. Run is Cruise, the Special buttons are the reloads, and SelfDestruct is
	/// Interact, which also rebuilds a wrecked teammate.
	/// </summary>
	public static class Action
	{
		public const int FireLeft = RewiredActions.FireLeft;
		public const int FireRight = RewiredActions.FireRight;
		public const int SpecialLeft = RewiredActions.ReloadLeft;
		public const int SpecialRight = RewiredActions.ReloadRight;
		public const int Run = RewiredActions.Cruise;
		public const int Melee = RewiredActions.Melee;
		public const int SelfDestruct = RewiredActions.Interact;

		public const int UI_Previous = RewiredActions.Up;
		public const int UI_Next = RewiredActions.Down;
		public const int UI_Left = RewiredActions.Left;
		public const int UI_Right = RewiredActions.Right;
	}
}
