/*
 * Adapts a two-argument function plus a stored closure value into a fixed Predicate<TInput> or
 * Func<TResult>, so one delegate object can be handed out and retargeted. Result is built once and
 * reads Closure and Func only when invoked, so Set or Clear changes what an already-issued Result
 * does. Invoking it after Clear fails because Func is null.
 */
namespace Ixretec.SystemCore {
    using System;

    public class PredicateWrapper<TClosure, TInput> {
        public TClosure Closure { get; set; }
        public Func<TClosure, TInput, bool> Func { get; set; }
        public Predicate<TInput> Result { get; }

        public PredicateWrapper() {
            // Binding the instance method once keeps Result the same delegate object across every
            // Set.
            Result = new Predicate<TInput>(Evaluate);
        }

        public void Clear() {
            this.Closure = default(TClosure);
            this.Func = null;
        }

        public PredicateWrapper<TClosure, TInput> Set(TClosure closure, Func<TClosure, TInput, bool> func) {
            this.Closure = closure;
            this.Func = func;

            return this;
        }

        private bool Evaluate(TInput input) {
            return this.Func(this.Closure, input);
        }
    }

    public class FuncWrapper<TClosure, TResult> {
        public TClosure Closure { get; set; }
        public Func<TClosure, TResult> Func { get; set; }
        public Func<TResult> Result { get; }

        public FuncWrapper() {
            Result = new Func<TResult>(Evaluate);
        }

        public void Clear() {
            this.Closure = default(TClosure);
            this.Func = null;
        }

        public FuncWrapper<TClosure, TResult> Set(TClosure closure, Func<TClosure, TResult> func) {
            this.Closure = closure;
            this.Func = func;

            return this;
        }

        private TResult Evaluate() {
            return this.Func(this.Closure);
        }
    }
}
