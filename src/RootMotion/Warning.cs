/*
 * Writes one warning per session using a single static flag that both overloads share. The first
 * call that logs silences both overloads afterwards, and calls outside play mode are skipped
 * unless logInEditMode is true.
 */
using UnityEngine;

namespace RootMotion {
	public static class Warning {

		public delegate void Logger(string message);

		public static bool logged;

		/// <summary>
		/// Logs a warning only once in any editor/play mode session.
		/// </summary>
		public static void Log(string message, Logger logger, bool logInEditMode = false) {
			if (!logInEditMode && !Application.isPlaying) return;
			if (logged) return;
			
			// A null logger prints nothing but still sets logged.
			if (logger != null) logger(message);

			logged = true;
		}

		public static void Log(string message, Transform context, bool logInEditMode = false) {
			if (!logInEditMode && !Application.isPlaying) return;
			if (logged) return;

			Debug.LogWarning(message, context);
			
			logged = true;
		}
	}
}
