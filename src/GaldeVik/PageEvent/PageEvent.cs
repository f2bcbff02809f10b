/*
 * Empty event-argument types that signal notifications between pages and carry no data.
 */
using System;

namespace GaldeVik.PageEvent
{
    /// <summary>
    /// Six delegate types pair with these argument classes: two take
    /// WriteToRunRefreshActionEventArgs, two take TuneToRunActionEventArgs, and
    /// Mode1CheckedEventHandler takes plain EventArgs, so handlers are told apart by delegate type
    /// rather than by payload.
    /// </summary>
    public class BanOtherPageActionEventArgs : EventArgs { }

    public class TuneToRunActionEventArgs : EventArgs { }

    public class WriteToRunRefreshActionEventArgs : EventArgs { }

    public delegate void RunRefreshActionEventHandler(object sender, WriteToRunRefreshActionEventArgs e);

    public delegate void WriteToRunActionEventHandler(object sender, WriteToRunRefreshActionEventArgs e);

    public delegate void BanOtherPageActionEventHandler(object sender, BanOtherPageActionEventArgs e);

    /// <summary>
    /// Has the same signature as TuneUpLoadRefreshRunEventHaneler, so one method can serve both,
    /// yet the two delegate types cannot be assigned to each other.
    /// </summary>
    public delegate void TuneRefreshRunEventHaneler(object sender, TuneToRunActionEventArgs e);

    public delegate void TuneUpLoadRefreshRunEventHaneler(object sender, TuneToRunActionEventArgs e);

    public delegate void Mode1CheckedEventHandler(object sender, EventArgs e);
}
