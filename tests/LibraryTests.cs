/*
 * Tests a Mecanim-driven state machine and two debug scripts through the Play harness. Each Logged
 * state writes to a shared List<string> context: a begin entry, one entry per update and an end
 * entry. A test checks the order of state calls by comparing that list. Host drives the machine
 * from Update, so Play.Do waits advance it frame by frame, while the second test calls update
 * directly. Capture swaps Console.Out around an action to collect what it prints.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Prime31.StateKit;
using UnityEngine;
using Xunit;

public class LibraryTests {
	/// <summary>
	/// The hash passed to the base ties the state to an animator state, and the name only labels
	/// log entries.
	/// </summary>
	abstract class Logged : SKMecanimState<List<string>> {
		readonly string name;
		protected Logged(string name, int hash) : base(hash) { this.name = name; }
		public override void begin() { _context.Add("begin " + name); }
		public override void update(float deltaTime, AnimatorStateInfo stateInfo) { _context.Add(name); }
		public override void end() { _context.Add("end " + name); }
	}
	class Run : Logged { public Run() : base("Run", Animator.StringToHash("Base Layer.Run")) { } }
	class Jump : Logged { public Jump() : base("Jump", Animator.StringToHash("Base Layer.Jump")) { } }
	/// <summary>
	/// With hash 0, the second test expects this state to log updates while the animator plays
	/// Jump, where Run logs none.
	/// </summary>
	class Always : Logged { public Always() : base("Always", 0) { } }

	class Host : MonoBehaviour {
		public SKMecanimStateMachine<List<string>> Machine;
		void Update() { Machine.update(Time.deltaTime); }
	}

	/// <summary>
	/// The finally block restores the old writer, so a throwing action does not leave later tests
	/// printing into this StringWriter.
	/// </summary>
	internal static string Capture(Action action) {
		TextWriter old = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try { action(); } finally { Console.SetOut(old); }
		return log.ToString();
	}

	[Fact]
	public void MecanimStatesRunWithTheirAnimatorStateAndChange() {
		Play.Start();
		List<string> log = new List<string>();
		GameObject go = new GameObject("Mecanim");
		Animator animator = go.AddComponent<Animator>();
		SKMecanimStateMachine<List<string>> machine = new SKMecanimStateMachine<List<string>>(animator, log, new Run());
		machine.addState(new Jump());
		int changes = 0;
		machine.onStateChanged += () => changes++;
		go.AddComponent<Host>().Machine = machine;
		animator.Play("Run");
		// A 0.04 wait gives two Run updates and the later 0.02 wait gives one, so each 0.02 of
		// waiting is one frame here.
		Play.Do("wait 0.04");
		Assert.Equal(new[] { "begin Run", "Run", "Run" }, log);
		log.Clear();
		Assert.IsType<Jump>(machine.changeState<Jump>());
		animator.Play("Jump");
		Play.Do("wait 0.02");
		Assert.Equal(new[] { "end Run", "begin Jump", "Jump" }, log);
		Assert.Equal(1, changes);
	}

	[Fact]
	public void MecanimStateRunsOnlyInItsAnimatorStateAndChangesOnlyToAnotherAddedType() {
		Play.Start();
		List<string> log = new List<string>();
		Animator animator = new GameObject("Mecanim").AddComponent<Animator>();
		SKMecanimStateMachine<List<string>> machine = new SKMecanimStateMachine<List<string>>(animator, log, new Run());
		machine.addState(new Always());
		int changes = 0;
		machine.onStateChanged += () => changes++;
		animator.Play("Jump");
		// The animator is in Jump, not Run, so this update adds nothing for Run.
		machine.update(0.02f);
		// Asking for the type that is already current returns the current state, with no end or
		// begin entry and no onStateChanged call.
		Assert.Same(machine.currentState, machine.changeState<Run>());
		Assert.Equal(new[] { "begin Run" }, log);
		Assert.Equal(0, changes);
		machine.changeState<Always>();
		machine.update(0.02f);
		Assert.Equal(new[] { "begin Run", "end Run", "begin Always", "Always" }, log);
		// Jump was never added to this machine, so changing to it throws, and Always stays current
		// with the count still 1.
		Assert.Throws<KeyNotFoundException>(() => machine.changeState<Jump>());
		Assert.IsType<Always>(machine.currentState);
		Assert.Equal(1, changes);
	}

	[Fact]
	public void DebugAidsPrintHitsAndDrawCurves() {
		Play.Start("Level1");
		GameObject probe = new GameObject("Probe");
		probe.transform.position = new Vector3(0.8f, 0.8f, 0);
		probe.AddComponent<ColliderTests>();
		Debug.Lines.Clear();
		// The probe at (0.8, 0.8) in Level1 is expected to print two hits and draw four red lines
		// in a single frame.
		string log = Capture(() => Play.Do("wait 0.02"));
		Assert.Contains("hits length: 2" + Environment.NewLine, log);
		Assert.Equal(4, Debug.Lines.Count(l => l.color.Equals(Color.red)));

		Play.Start();
		new GameObject("Graph").AddComponent<GraphingScripts>();
		// Nothing is drawn by 0.9 s. After another 0.5 s the lines start at every whole y from 0
		// to 8 and at x of 1 or more.
		Play.Do("wait 0.9");
		Assert.Empty(Debug.Lines);
		Play.Do("wait 0.5");
		Assert.Equal(Enumerable.Range(0, 9).Select(y => (float)y), Debug.Lines.Select(l => l.start.y).Distinct().OrderBy(y => y));
		Assert.All(Debug.Lines, l => Assert.True(l.start.x >= 1f));
		// One yellow line must end 0.2 below its start, within 1e-4.
		Assert.Contains(Debug.Lines, l => l.color.Equals(Color.yellow) && Math.Abs(l.end.y - l.start.y + 0.2f) < 1e-4f);
	}
}
