/*
 * Runs queued steps one after another; a step may end later through a child Await. The Add and
 * Handle methods queue steps and Commit starts them. Next walks the queue with _ix and Run calls
 * each step, while Done, Abort and ThrowEx end, stop or redirect the chain and tell its parent.
 * Result is the shared value: it is copied into a child as its step starts and back into the
 * parent when the child is done.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using jQueryApi;
using PnxRetro;

namespace PnxCommon
{
    /// <summary>
    /// Runs its steps in order. An async step (AddAw, AddDl) gets a child Await that starts with
    /// the chain's Result; the step ends when the child is done, and its Result becomes the
    /// chain's. A thrown name skips to the next handler of that name, else goes to the parent.
    /// </summary>
    public class Await
    {
        public static Await AsyncAw = new Await();

        public object Result;
        private List<AwStep> _steps = new List<AwStep>();
        /// <summary>
        /// Index of the next step. It moves past a step before that step runs, so ThrowEx looks
        /// only at later steps.
        /// </summary>
        private int _ix = 0;
        private Await _parent;
        private bool _done;
        private Exception _exception;

        [AlternateSignature]
        public extern Await AddAw(Action<Await> fn);
        [AlternateSignature]
        public extern Await AddAw<T1>(Action<Await, T1> fn, T1 a1);
        [AlternateSignature]
        public extern Await AddAw<T1, T2>(Action<Await, T1, T2> fn, T1 a1, T2 a2);
        [AlternateSignature]
        public extern Await AddAw<T1, T2, T3>(Action<Await, T1, T2, T3> fn, T1 a1, T2 a2, T3 a3);
        [AlternateSignature]
        public extern Await AddAw<T1, T2, T3, T4>(Action<Await, T1, T2, T3, T4> fn, T1 a1, T2 a2, T3 a3, T4 a4);
        public Await AddAw(Delegate fn, object a1, object a2, object a3, object a4)
        {
            // The arguments after fn, as many as the caller passed, become the step's stored
            // arguments: AddAw(fn, x) stores [x].
            return Add(null, fn, (List<object>)Script.Literal("Array.prototype.slice.call(arguments, 1)"), true);
        }
        public Await AddDl(Action<Await> fn) { return Add(null, fn, new List<object>(), true); }
        /// <summary>
        /// A sync step: Run calls it with this chain and goes straight on.
        /// </summary>
        public Await AddDx(Action<Await> fn) { return Add(null, fn, null, false); }
        public Await AddFn(Action fn) { return Add(null, fn, null, false); }
        /// <summary>
        /// A named step is a handler: Next skips it, and only ThrowEx runs it.
        /// </summary>
        public Await HandleDl(string name, Action<Await> fn) { return Add(name, fn, new List<object>(), true); }
        public Await HandleDx(string name, Action<Await> fn) { return Add(name, fn, null, false); }

        private Await Add(string name, Delegate fn, List<object> args, bool async)
        {
            AwStep step = new AwStep();
            step.Name = name;
            step.Fn = fn;
            step.Args = args;
            step.Async = async;
            _steps.Add(step);
            return this;
        }

        [ScriptField]
        public extern object this[string name] { get; set; }

        [AlternateSignature]
        public extern void Commit();
        public void Commit(Await parent)
        {
            _parent = parent;
            if (parent != null) Result = parent.Result;
            Next();
        }

        private void Next()
        {
            while (!_done && _ix < _steps.Count)
            {
                AwStep step = _steps[_ix++];
                // An async step stops the loop; its child's Done calls Next again to go on.
                if (step.Name == null && !Run(step)) return;
            }
            // Called with no argument, so the last Result stands.
            Done();
        }

        /// <summary>Runs one step; false when the step is async and ends later.</summary>
        private bool Run(AwStep step)
        {
            if (!step.Async)
            {
                Script.Literal("{0}({1})", step.Fn, this);
                return true;
            }
            Await child = new Await();
            child._parent = this;
            child.Result = Result;
            // The child comes first, then the stored arguments. The child has no steps, so only
            // its Done, Abort or ThrowEx moves this chain on.
            Script.Literal("{0}.apply(null, [{1}].concat({2}))", step.Fn, child, step.Args);
            return false;
        }

        [AlternateSignature]
        public extern void Done();
        public void Done(object result)
        {
            if (_done) return;
            // Counts the passed arguments, so Done(null) sets Result to null while Done() keeps
            // it.
            if ((int)Script.Literal("arguments.length") > 0) Result = result;
            _done = true;
            if (_parent != null)
            {
                _parent.Result = Result;
                _parent.Next();
            }
        }

        public void Abort()
        {
            if (_done) return;
            // No parent is resumed: this chain and every ancestor stop for good.
            _done = true;
            if (_parent != null) _parent.Abort();
        }

        public void ThrowAjax(string name, string url, jQueryXmlHttpRequest request, string textStatus, string where)
        {
            ThrowEx(LocalExceptions.Error(name, String.Format("{0} {1} loading {2}", request != null ? request.Status : 0, textStatus, url), where));
        }

        public void ThrowEx(Exception ex)
        {
            if (_done) return;
            string name = (string)Type.GetField(ex, "name");
            // E.g. steps [A async, B, handler X, C]: A's child throws X and, having no steps,
            // passes it here with _ix already past A. B is skipped, the handler runs, then C.
            for (int i = _ix; i < _steps.Count; i++)
            {
                if (_steps[i].Name == name)
                {
                    _ix = i + 1;
                    _exception = ex;
                    // A sync handler goes on with the steps after it; an async one goes on through
                    // its child's Done.
                    if (Run(_steps[i])) Next();
                    return;
                }
            }
            _done = true;
            PassUp(ex);
        }

        private void PassUp(Exception ex)
        {
            if (_parent != null) _parent.ThrowEx(ex);
            else Inform.Error("{0}: {1}", Type.GetField(ex, "name"), ex.Message);
        }

        /// <summary>Passes the handled exception on to the chain's parent and ends the chain.</summary>
        public static void RethrowAw(Await aw)
        {
            // The exception is the one ThrowEx stored before running this chain's handler.
            aw._done = true;
            aw.PassUp(aw._exception);
        }

        /// <summary>Goes on when the chain's Result is the one required, else aborts.</summary>
        public static void RequireResultAw(Await aw, bool result)
        {
            // E.g. after Pop.OkCancelAw ends with false, RequireResultAw(aw, true) aborts the
            // chain and all its parents.
            if ((bool)aw.Result == result) aw.Done();
            else aw.Abort();
        }
    }

    /// <summary>
    /// One queued step: Name is null except on handlers, and Args is null on sync steps.
    /// </summary>
    internal sealed class AwStep
    {
        public string Name;
        public Delegate Fn;
        public List<object> Args;
        public bool Async;
    }
}
