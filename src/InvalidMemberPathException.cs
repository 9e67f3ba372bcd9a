/*
 * Exception type for an invalid member path; it adds no state of its own and carries only a
 * message and an optional inner exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace FendaVia.Em2s
{
	[Serializable]
	public class InvalidMemberPathException : Exception
	{
		public InvalidMemberPathException() { }
		public InvalidMemberPathException(string message) : base(message) { }
		public InvalidMemberPathException(string message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// Protected, not private, because the class is not sealed, so derived exceptions can chain
		/// to it when they are deserialized.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		protected InvalidMemberPathException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
