namespace EVLETEC.Wonderland
{
	/// <summary>
	/// A Player Controller is the unified common interface (not a base class to keep the opportunity to customize a player)
	/// Each player binds to a player controller (PlayerControllerBase is advice but not mandatory)
	/// It gives the same functions to player on both client and standalone
	/// Note: we may forward his implementation to a playerControllerBase, like the Controller or the Player class
	/// For future standardization of code between client, between server, between indifferenciable client/standalone versions, Prefer using the same function signature:
	/// - MEVT CONSTRUCTOR(maybe with or without any args..) for constructing the current player/controller instance
	/// </summary>
	public interface PlayerControllerBinder<ActionType> where ActionType : struct, System.IComparable, System.IFormattable
	{
		/// <summary>
		/// Activate type button
		/// </summary>
		void Bind(ActionType type);
		/// <summary>
		/// Disable type button
		/// </summary>
		void Unbind(ActionType type);
		/// <summary>
		/// Update the player
		/// </summary>
		void Update();
		/// <summary>
		/// return Joystick/keyboard low level id (or uid? ..?)
		/// </summary>
		int JoystickId{get;}
		/// <summary>
		/// return joystick/keyboard high level id, which is the same between the clients and the server
		/// </summary>
		int GetControllerUid();
		/// <summary>
		/// Map the actions keycode into a string to display (like the actions if yo do not want to implement a dictionnary...)
		/// </summary>
		string Name{get;}
		/// <summary>
		/// Map the actions keycode into a string to display (like the actions if yo do not want to implement a dictionnary...)
		/// </summary>
		string ControllerName{get;}
		/// <summary>
		/// Get the type of the device
		/// </summary>
		System.Type ControllerType{get;}
		/// <summary>
		/// return if the actions associated are activated
		/// </summary>
		bool Enabled{get;set;}
		/// <summary>
		/// Give the controller the player he is bound to
		/// </summary>
		IPlayer<ActionType> Player{get;set;}
		/// <summary>
		/// Allow to return a string representing the action
		/// </summary>
		string ActionString(ActionType type);
	}
}
