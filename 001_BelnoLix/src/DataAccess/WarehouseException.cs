/*
 * Carries a WarehouseExceptionType with the message, so a catch block can branch on Type instead
 * of parsing the text.
 */
using System;

namespace DrameTia
{
	public class WarehouseException : Exception
	{
		public WarehouseExceptionType Type { get; private set; }

		public WarehouseException(WarehouseExceptionType type, string message) : base(message)
		{
			Type = type;
		}
	}
}
