using System;
using System.Collections.Generic;
using UnityEngine;


namespace Prime31.StateKit
{
	public sealed class SKMecanimStateMachine<T>
	{
		private Dictionary<Type, SKMecanimState<T>> _states = new Dictionary<Type, SKMecanimState<T>>();
		private T _context;
		private SKMecanimState<T> _currentState;
		public Animator animator;

		// Convenience property which will return the current state.
		public SKMecanimState<T> currentState
		{
			get
			{
				return _currentState;
			}
		}		

		public event Action onStateChanged;
	

		public SKMecanimStateMachine( Animator animator, T context, SKMecanimState<T> initialState )
		{
			this.animator = animator;
			_context = context;
			// The initial state is registered too, so changeState can return to it later.
			addState( initialState );

			// Set the new state and call begin
			_currentState = initialState;
			_currentState.begin();
		}
		
		
		public void addState( SKMecanimState<T> state )
		{
			state.setMachineAndContext( this, _context );
			// States are keyed by runtime type, so adding a second state of the same type replaces
			// the first.
			_states[state.GetType()] = state;
		}


		public void update( float deltaTime )
		{
			var animState = animator.GetCurrentAnimatorStateInfo( 0 );
			// Only animator layer 0 is checked, using its full path hash.
			if( _currentState.mecanimStateHash == 0 || animState.fullPathHash == _currentState.mecanimStateHash )
			{
				var existinState = _currentState;
				// reason may call changeState; if it does, update is skipped for this frame.
				_currentState.reason();

				// if we didnt change state call update
				if( existinState == _currentState )
					_currentState.update( deltaTime, animState );
			}
		}
		
	
		public R changeState<R>() where R : SKMecanimState<T>
		{
			// avoid changing to the same state
			var newType = typeof( R );
			// Requesting the current type returns it without calling end, begin or onStateChanged.
			if( _currentState.GetType() == newType )
				return _currentState as R;
			
			// call end and swap states
			_currentState.end();
			// The target type must already have been added with addState, or the dictionary lookup
			// throws.
			_currentState = _states[newType];
			
			// Call begin of the new state
			_currentState.begin();

			// fire the changed event if we have a listener
			if( onStateChanged != null )
				onStateChanged();
			
			return _currentState as R;
		}
	
	}

}
