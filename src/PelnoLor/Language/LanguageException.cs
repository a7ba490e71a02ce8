/*
 * Error type raised for translation lookup and text component failures.
 */
using System;

namespace PelnoLor.Language {

	public class LanguageException : System.Exception {

		public LanguageException(string message) : base(message) {
		}
	}

}
