using System;

namespace PelnoLor.Language {

	public class LanguageException : Exception {

		public LanguageException(string message) : base(message) {
		}
	}

}
