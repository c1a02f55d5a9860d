/*
 * Wraps an event handler so that the event source does not keep the handler's target object alive.
 */
using System;
using System.Reflection;

namespace SourceTree.Utils
{
	public sealed class SimpleWeakEventHandler<TEventArgs> where TEventArgs : EventArgs
	{
		private readonly WeakReference _targetReference;
		private readonly MethodInfo _method;


		public SimpleWeakEventHandler(EventHandler<TEventArgs> callback)
		{
			_method = callback.Method;
			// Only the target is held weakly, and the second argument keeps tracking it after
			// finalization.
			_targetReference = new WeakReference(callback.Target, true);
		}

		public void Handler(object sender, TEventArgs e)
		{
			// If the target has been collected, or the callback had no target, the call is
			// dropped.
			var target = _targetReference.Target;
			if (target != null)
			{
				var callback =
					(Action<object, TEventArgs>)
					Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), target, _method, true);
				if (callback != null)
				{
					callback(sender, e);
					return;
				}
			}
		}
	}
}
