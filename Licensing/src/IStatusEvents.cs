/*
 * Internal set of seven status events, each with its own event-argument type; Disconnected and
 * Closed pass plain EventArgs with no data.
 */
using System;

namespace Licensing
{
    internal interface IStatusEvents
	{
		event EventHandler<DoubleValueEventArgs> Connected;

		event EventHandler<System.EventArgs> Disconnected;

		event EventHandler<FlagEventArgs> Progress;

		event EventHandler<TextEventArgs> Completed;

		event EventHandler<ItemsEventArgs> Failure;

		event EventHandler<ExceptionEventArgs> Warning;

		event EventHandler<System.EventArgs> Closed;
	}
}
