using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HostPreviewApp.AppLibrary
{
    /// <summary>
    /// Provides weak event implementation to prevent strong referencing (avoids memory leaks).
    /// </summary>
    /// <typeparam name="TEventArgs">Type of event arguments.</typeparam>
    public class WeakEvent<TEventArgs>
        where TEventArgs : System.EventArgs
    {
        private readonly Action<EventHandler<TEventArgs>, object, TEventArgs> m_invokeAction;
        private readonly List<WeakDelegate<EventHandler<TEventArgs>>> m_listOfWeakDelegates;

        /// <summary>
        /// WeakEvent instance constructor.
        /// </summary>
        /// <param name="action">Action to be invoked when an event is raised.</param>
        internal WeakEvent(Action<EventHandler<TEventArgs>, object, TEventArgs> action)
        {
            // EventHandler<T> is always a delegate, so this check always passes.
            if (!typeof(Delegate).IsAssignableFrom(typeof(EventHandler<TEventArgs>)))
            {
                throw new InvalidOperationException("The type of the event must be a delegate type.");
            }

            m_listOfWeakDelegates = new List<WeakDelegate<EventHandler<TEventArgs>>>();
            m_invokeAction = action;
        }

        /// <summary>
        /// Invokes the underlying event causing all non gc:d weak event handlers to be notified.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="eventArgs">The event args.</param>
        public void Invoke(object sender, TEventArgs eventArgs)
        {
            // Despite its name, this holds a snapshot of the handlers that were alive. It is taken
            // under the lock so that handlers can run outside the lock and may subscribe or
            // unsubscribe safely.
            List<WeakDelegate<EventHandler<TEventArgs>>> deadHandlers;
            lock (m_listOfWeakDelegates)
            {
                // first, remove all that are not alive anymore
                m_listOfWeakDelegates.RemoveAll(eh => !eh.IsAlive);

                // make a copy of alive ones
                deadHandlers = m_listOfWeakDelegates.ToList();
            }

            // return results to live delegates
            deadHandlers.ForEach(eh =>
            {
                // The target can be collected between the snapshot and this point, and then the
                // Delegate getter gives null.
                var eventHandler = eh.IsAlive ? eh.Delegate : null;

                if (eventHandler != null)
                    m_invokeAction(eventHandler, sender, eventArgs);
            });
        }

        /// <summary>
        /// Adds the specified event handler to the list of handlers, unless it is already added.
        /// </summary>
        /// <param name="handler">The handler to add.</param>
        protected void AddHandler(EventHandler<TEventArgs> handler)
        {
            lock (m_listOfWeakDelegates)
            {
                m_listOfWeakDelegates.RemoveAll(eh => !eh.IsAlive);
                // Adding the same handler twice stores it twice, so it is invoked twice. There is
                // no duplicate check. A null handler, or a static method with no Target, throws in
                // the WeakDelegate constructor.
                m_listOfWeakDelegates.Add(new WeakDelegate<EventHandler<TEventArgs>>(AsDelegate(handler)));
            }
        }

        /// <summary>
        /// Removes the specified event handler from the list of handlers. Also removes all non-alive handlers.
        /// </summary>
        /// <param name="handler">The handler to remove.</param>
        protected void RemoveHandler(EventHandler<TEventArgs> handler)
        {
            lock (m_listOfWeakDelegates)
            {
                // Removes every matching entry, not just one, so one remove undoes all earlier
                // duplicate adds of the same handler.
                m_listOfWeakDelegates.RemoveAll(weakDelegates => !weakDelegates.IsAlive || weakDelegates.IsSameAs(AsDelegate(handler)));
            }
        }

        private static Delegate AsDelegate(EventHandler<TEventArgs> handler)
        {
            return handler;
        }
    }

    /// <summary>
    /// This class provides a weak reference to a delegate, which allows objects to become garbage
    /// collected even if they are subscribing to events.
    /// </summary>
    /// <typeparam name="T">The type of delegate this object should be a weak reference to.</typeparam>
    public class WeakDelegate<T> where T : class
    {
        private readonly WeakReference m_weakReference;
        private readonly MethodInfo m_methodInfo;

        /// <summary>
        /// Determines whether the weak reference is still alive, i.e. if its target is not gc:d.
        /// </summary>
        public bool IsAlive
        {
            get { return this.m_weakReference.IsAlive; }
        }

        /// <summary>
        /// Returns a new instance of the delegate contained in the weak reference, by delegating the call
        /// to Delegate.CreateDelegate passing the WeakReference.Target object as the object
        /// to invoke on.
        /// </summary>
        public T Delegate
        {
            // Reads Target only once, and gives null if it has been collected.
            get
            {
                object target = m_weakReference.Target;
                return target == null ? null : (T)(object)System.Delegate.CreateDelegate(typeof(T), target, m_methodInfo);
            }
        }

        /// <summary>
        /// Instantiates a new instance of WeakDelegate, creating a weak reference to the target
        /// of the delegate (source.Target).
        /// </summary>
        /// <param name="source">The source delegate to create a weak reference for.</param>
        public WeakDelegate(Delegate source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            // Static methods and lambdas that capture nothing have no target to hold weakly. A
            // lambda that captures only locals has a closure object as its target, and that
            // closure can be collected right away and silently stop the handler.
            if (source.Target == null)
                throw new ArgumentException("Source points to a null target. This is not usable as a weak reference.");
            if (source.GetType() != typeof(T))
                throw new ArgumentException("Source type must match the type passed as the type parameter 'T'");

            // Only the target is held weakly, while the MethodInfo is held strongly. That is
            // enough to rebuild the delegate as long as the target is alive.
            this.m_weakReference = new WeakReference(source.Target);
            this.m_methodInfo = source.Method;
        }

        /// <summary>
        /// Compares the target and method for equality with the specified source delegate.
        /// </summary>
        /// <param name="source">The source delegate to compare this instance with.</param>
        public bool IsSameAs(Delegate source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            return source.Target == this.m_weakReference.Target && source.Method.Equals(this.m_methodInfo);
        }
    }
}
