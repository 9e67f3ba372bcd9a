/*
 * Sealed exception for an invalid unique constraint, holding only a message and an optional inner
 * exception.
 */
using System;
using System.Runtime.Serialization;

namespace FendaVia.Em2s
{
	[Serializable]
	public sealed class InvalidUniqueConstraintException : Exception
	{
		public InvalidUniqueConstraintException() { }
		public InvalidUniqueConstraintException(string message) : base(message) { }
		public InvalidUniqueConstraintException(string message, Exception inner) : base(message, inner) { }
		/// <summary>
		/// Private is enough here because the class is sealed; the serializer locates this
		/// constructor by reflection.
		/// </summary>
		[System.Security.SecuritySafeCritical]
		private InvalidUniqueConstraintException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
