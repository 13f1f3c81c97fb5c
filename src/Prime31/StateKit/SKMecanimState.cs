/*
 * Base for states run by SKMecanimStateMachine; the machine hands over itself and the shared
 * context, then onInitialized runs.
 */
namespace Prime31.StateKit
{
	public abstract class SKMecanimState<T>
	{
		/// <summary>
		/// Zero, from the parameterless constructor, lets the machine run the state whatever the
		/// animator is playing.
		/// </summary>
		internal int mecanimStateHash;
		protected SKMecanimStateMachine<T> _machine;
		protected T _context;
	
		public SKMecanimState()
		{}
		
		public SKMecanimState( string mecanimStateName ) : this( UnityEngine.Animator.StringToHash( mecanimStateName ) )
		{}
		
		
		public SKMecanimState( int mecanimStateHash )
		{
			this.mecanimStateHash = mecanimStateHash;
		}
		
		
		internal void setMachineAndContext( SKMecanimStateMachine<T> machine, T context )
		{
			_machine = machine;
			_context = context;
			onInitialized();
		}


		public virtual void onInitialized()
		{}


		public virtual void begin()
		{}

		
		public virtual void reason()
		{}
		
		
		public abstract void update( float deltaTime, UnityEngine.AnimatorStateInfo stateInfo );
		

		public virtual void end()
		{}

	}

}
