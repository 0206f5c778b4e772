using System.Collections.Generic;
using System;

namespace Plugins.Torviza.Utilities
{
    /// <summary>
    /// Combines conditions with OR: true when any registered func returns true, false when none are
    /// registered.
    /// </summary>
    public class Evaluator
    {
        private List<Func<bool>> funcs = new List<Func<bool>>();

        /// <summary>
        /// Adds another func that can result in IsTrue() being true.
        /// </summary>
        public void IsTrueWhen(Func<bool> func)
        {
            funcs.Add(func);
        }

        /// <summary>
        /// Removes the specified func and prevents it from causing IsTrue() to be true.
        /// </summary>
        public void RemoveFunc(Func<bool> func)
        {
            // Removes only the first matching entry, so a func added twice must be removed twice.
            funcs.Remove(func);
        }

        /// <summary>
        /// Automatically clears funcs whose Target has been destroyed.
        /// </summary>
        public bool IsTrue()
        {
            //auto clear dead funcs
            funcs.RemoveAll(f => f.Target != null && f.Target.Equals(null));

            //return true if any of the funcs are true
            foreach (Func<bool> f in funcs)
            {
                // Stops at the first true func, so later funcs are not invoked on this call.
                if (f())
                {
                    return true;
                }
            }

            return false;
        }

        public bool IsFalse()
        {
            return !IsTrue();
        }

        /// <summary>
        /// Automatically clears funcs whose Target has been destroyed.
        /// </summary>
        public Func<bool> GetFuncCausingTrue()
        {
            //auto clear dead funcs
            funcs.RemoveAll(f => f.Target != null && f.Target.Equals(null));

            //return the first func that is true
            foreach (Func<bool> f in funcs)
            {
                if (f())
                {
                    return f;
                }
            }
            // Reached when no func is true, including when the list is empty.
            return null;
        }
    }
}
