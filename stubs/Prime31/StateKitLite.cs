// Stand-in for Prime31 StateKitLite: an enum state machine calling <State>_Enter/_Tick/_Exit by name.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Prime31.StateKitLite {
	public class StateKitLite<TEnum> : MonoBehaviour where TEnum : struct, Enum {
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodsByType = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		Dictionary<string, MethodInfo> stateMethods;
		TEnum _currentState;
		TEnum _previousState;
		bool hasState;

		// A new value stores the old one in previousState, then runs the old Exit (which already
		// sees the new currentState) and the new Enter; the same value does nothing.
		protected TEnum currentState {
			get { return _currentState; }
			set {
				if (EqualityComparer<TEnum>.Default.Equals(_currentState, value)) {
					return;
				}
				TEnum old = _currentState;
				bool hadState = hasState;
				_previousState = old;
				_currentState = value;
				hasState = true;
				if (hadState) {
					Call(old, "_Exit");
				}
				Call(value, "_Enter");
			}
		}

		protected TEnum previousState {
			get { return _previousState; }
		}

		// Enters the given state (without an Exit or a previousState).
		protected TEnum initialState {
			set {
				_currentState = value;
				hasState = true;
				Call(value, "_Enter");
			}
		}

		public TEnum publicCurrentState {
			get { return _currentState; }
		}

		protected virtual void Awake() {
			CacheMethods();
		}

		protected virtual void FixedUpdate() {
			if (hasState) {
				Call(_currentState, "_Tick");
			}
		}

		void CacheMethods() {
			Type type = GetType();
			if (!methodsByType.TryGetValue(type, out stateMethods)) {
				stateMethods = new Dictionary<string, MethodInfo>();
				BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
				foreach (TEnum state in Enum.GetValues<TEnum>()) {
					foreach (string suffix in new[] { "_Enter", "_Tick", "_Exit" }) {
						string name = state + suffix;
						for (Type t = type; t != null && t != typeof(StateKitLite<TEnum>); t = t.BaseType) {
							MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
							if (m != null) {
								stateMethods[name] = m;
								break;
							}
						}
					}
				}
				methodsByType[type] = stateMethods;
			}
		}

		void Call(TEnum state, string suffix) {
			if (stateMethods == null) {
				CacheMethods();
			}
			MethodInfo m;
			if (stateMethods.TryGetValue(state + suffix, out m)) {
				m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
			}
		}
	}
}
