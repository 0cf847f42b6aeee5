namespace HostPreviewApp.AppLibrary
{
    /// <summary>
    /// Provides weak event implementation to prevent strong referencing.
    /// </summary>
    /// <typeparam name="TEventArgs">Type of event arguments.</typeparam>
    public class WeakEventHandler<TEventArgs> : WeakEvent<TEventArgs> where TEventArgs : System.EventArgs
    {
        /// <summary>
        /// Each stored handler is called directly with the sender and the args.
        /// </summary>
        public WeakEventHandler()
            : base((d, s, e) => d(s, e))
        { }

        public event System.EventHandler<TEventArgs> WeakHandler
        {
            add { this.AddHandler(value); }
            remove { this.RemoveHandler(value); }
        }
    }
}
