using System;
using System.Collections.Generic;
using UnityEngine;

namespace EVLETEC.Wonderland
{
	public class Player<ActionType> : IPlayer<ActionType> where ActionType : struct, System.IComparable, System.IFormattable
	{
		/// <summary>
		/// Static, so every player shares the same smoothing threshold.
		/// </summary>
		public static int SmoothingDirection = 0;
		protected int _number = 0;
		private Vector2 _lastMove = Vector2.zero;
		private int _smoothFramesCounter = 0;
		private int _smoothFramesCounterChange = 0;
		protected float _angle;
		/// <summary>
		/// Essential. 
		/// Origin of inputs. And also a controller dictionnary.
		/// Bind a player to a controller, forwards the move axis and the controller status
		/// his custom dictionary will forward the input to any Player (so it's completely independent of player-specific requirements)
		/// </summary>
		protected PlayerControllerBinder<ActionType> _controller;
		/// <summary>
		/// used for client/recorder disable when connected to server
		/// </summary>
		protected bool _enabled = false;
		protected System.Action _onControllerChange = ()=>{};

		private Action _waitingConf;

		// Movement management, apply, anim, rot ...
		protected Vector2 _movement = Vector2.zero;
		// Actions that can be triggered
		protected Dictionary<ActionType, IAction<ActionType>> _actions = new Dictionary<ActionType, IAction<ActionType>>();
	
		#region initialization
		/// <summary>
		/// Default constructor
		/// </summary>
		public Player()
		{
			// Queued bindings run once on the next controller change and are then cleared.
			_onControllerChange += () => {
				if(_waitingConf != null)
				{
					_waitingConf();
					_waitingConf = null;
				}
			};
		}

		#endregion

		#region IPlayer implementation

		public int Number
		{
			get{return _number;}set{_number = value;}
		}

		public PlayerControllerBinder<ActionType> Controller
		{
			get{ return _controller; }set
			{
				// Reassigning the same controller does not fire the change handlers or rebind.
				if(_controller == value)
					return;
				_controller = value;
				// Queued bindings run before refreshAllActions, so they are already in _actions
				// when everything is rebound.
				_onControllerChange();
				refreshAllActions();
			}
		}

		/// <summary>
		/// entrée unique du mouvement. Set le mouvement avec une Vector2. le Player gère lui même le cycle :idle start move change stop
		/// </summary>
		public Vector2 Move
		{
			get{ return _movement; }set
			{
				if(_enabled && value != _movement)
				{
					_smoothFramesCounterChange++;
					// A new direction must be reported SmoothingDirection times in a row before it
					// applies. With 3: v, v, v applies v on the third set, and a different value
					// in between restarts the count at 1. Once more than SmoothingDirection
					// changes have been seen, the count stops restarting. 0 applies every change
					// at once.
					if(SmoothingDirection == 0 || _smoothFramesCounterChange > SmoothingDirection || value == _lastMove)
					{
						_smoothFramesCounter++;
						if (_smoothFramesCounter >= SmoothingDirection)
						{
							_smoothFramesCounterChange = 0;
							_smoothFramesCounter = 0;
							if(_movement == Vector2.zero)
							{
								_movement = value;
								// Degrees measured from +y and counter-clockwise: (0,1) gives 0,
								// (-1,0) gives 90 and (1,0) gives -90.
								_angle = Mathf.Atan2(-_movement.x, _movement.y)*Mathf.Rad2Deg;
								StartMove();
							}
							else if(value == Vector2.zero)
							{
								_movement = value;
								StopMove();
							}
							else
							{
								_movement = value;
								_angle = Mathf.Atan2(-_movement.x, _movement.y)*Mathf.Rad2Deg;
								ChangeMove();
							}
						}
					}
					else {
						_smoothFramesCounter = 1;
						_lastMove = value;
					}
				}
			}
		}

		public float Angle
		{
			get{ return _angle; }private set {}
		}

		public virtual bool IsActive()
		{
			return _actions.Count>0;
		}

		public event System.Action OnControllerChange
		{
			add     {  _onControllerChange += value; }
			remove  { _onControllerChange -= value; }
		}

		public bool Enabled
		{
			get{ return _enabled; }
			set
			{
				_enabled = value;
				// Zeroes movement and angle without calling StopMove; while disabled, Move, Action
				// and ActionRelease are ignored.
				if(!_enabled)
				{
					_movement = Vector2.zero;
					_angle = 0.0f;
				}
			}
		}

		public virtual void Enable()
		{
			Enabled = true;
		}

		public virtual void Disable()
		{
			Enabled = false;
		}

		public virtual void StartMove()
		{
		}

		public virtual void ChangeMove()
		{
		}

		public virtual void StopMove()
		{
		}

		public virtual void Action(ActionType type)
		{
			if(_enabled && _actions.ContainsKey(type))
				_actions[type].DoIt();
		}

		public virtual void ActionRelease(ActionType type)
		{
			if(_enabled && _actions.ContainsKey(type))
				_actions[type].StopIt();
		}

		public virtual void SetAction(ActionType type, IAction<ActionType> act)
		{
			if(act == null)
			{
				if(this.Controller != null)
					this.Controller.Unbind(type);
				_actions.Remove(type);
				return;
			}
			if(this.Controller != null)
			{
				_actions[type] = act;
				this.Controller.Bind(type);
			}
			else
			{
				// With no controller, the action stays out of _actions until one is set, so
				// GetAction returns null and IsActive ignores it until then.
				if(_waitingConf == null)
					_waitingConf = () => {
						_actions[type] = act;
						this.Controller.Bind(type);
					};
				else
					_waitingConf += () => {
						_actions[type] = act;
						this.Controller.Bind(type);
					};
			}
		}

		public virtual IAction<ActionType> GetAction(ActionType type)
		{
			if(!_actions.ContainsKey(type))
				return null;
			return _actions[type];
		}

		public virtual void RemoveAllActions()
		{
			_actions.Clear();
		}

		public void refreshAllActions()
		{
			if(this.Controller != null)
				foreach(KeyValuePair<ActionType, IAction<ActionType>> it in _actions)
					this.Controller.Bind(it.Key);
		}

		#endregion
	}
}
