/*
 * Empty event-argument types that signal notifications between pages and carry no data.
 */
using System;

namespace GaldeVik.PageEvent
{
    public class BanOtherPageActionEventArgs : EventArgs { }

    public class TuneToRunActionEventArgs : EventArgs { }

    public class WriteToRunRefreshActionEventArgs : EventArgs { }
}
