/*
 * Provides shared per-type pools of reusable collections, string builders, memory streams and
 * wrapper objects, so callers can borrow one instead of allocating a new one. Each pool is a
 * static readonly field in a generic nested class, so each closed type argument gets its own
 * separate pool: List<int> and List<string> do not share. Every object kind has the same helper
 * set of acquire, release by ref, acquire as a scope and count-check scope, and each helper is a
 * one-line forward to that pool. Each pool is built with a factory and a lambda that empties the
 * object.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace Ixretec.SystemCore
{
	public static class CollectionCache
	{
		/// <summary>
		/// There is one pool per element type T, and its field is set by this nested class's own
		/// static initialization, not when CollectionCache itself is first touched.
		/// </summary>
		public static class HashSetCache<T>
		{
			/// <summary>
			/// The factory makes an empty set, and the emptying lambda goes in the third
			/// constructor slot; the StringBuilder and MemoryStream pools put theirs in the second
			/// slot instead.
			/// </summary>
			public static readonly ReleasePool<HashSet<T>> pool = new ReleasePool<HashSet<T>>(() => new HashSet<T>(), null, x => x.Clear(), 0);
		}

		public static HashSet<T> GetHashSet<T>() {return HashSetCache<T>.pool.Acquire();}
		/// <summary>
		/// The caller's variable is handed to the pool by ref, so the pool's Release can act on the
		/// caller's own reference rather than on a copy of it.
		/// </summary>
		public static void ReleaseHashSet<T>(ref HashSet<T> value) {HashSetCache<T>.pool.Release(ref value);}
		public static ReleasePool<HashSet<T>>.AcquireScope GetHashSetScoped<T>() {return HashSetCache<T>.pool.AcquireScoped();}
		public static ReleasePool<HashSet<T>>.CountScope CheckHashSetCountScoped<T>() {return HashSetCache<T>.pool.CheckCountScoped();}

		public static class ListCache<T>
		{
			public static readonly ReleasePool<List<T>> pool = new ReleasePool<List<T>>(() => new List<T>(), null, x => x.Clear(), 0);
		}

		public static List<T> GetList<T>() {return ListCache<T>.pool.Acquire();}
		public static void ReleaseList<T>(ref List<T> value) {ListCache<T>.pool.Release(ref value);}
		public static ReleasePool<List<T>>.AcquireScope GetListScoped<T>() {return ListCache<T>.pool.AcquireScoped();}
		/// <summary>
		/// Returns the scope and also puts the pooled list in value, the same object as
		/// scope.Value, so the caller needs no second lookup.
		/// </summary>
		public static ReleasePool<List<T>>.AcquireScope GetListScoped<T>(out List<T> value) {var scope = ListCache<T>.pool.AcquireScoped(); value = scope.Value; return scope;}
		public static ReleasePool<List<T>>.CountScope CheckListCountScoped<T>() {return ListCache<T>.pool.CheckCountScoped();}

		/// <summary>
		/// The pool is keyed on both type arguments, so Dictionary&lt;string, int&gt; and
		/// Dictionary&lt;int, string&gt; each have their own pool.
		/// </summary>
		public static class DictionaryCache<T, U>
		{
			public static readonly ReleasePool<Dictionary<T, U>> pool = new ReleasePool<Dictionary<T, U>>(() => new Dictionary<T, U>(), null, x => x.Clear(), 0);
		}

		public static Dictionary<T, U> GetDictionary<T, U>() {return DictionaryCache<T, U>.pool.Acquire();}
		public static void ReleaseDictionary<T, U>(ref Dictionary<T, U> value) {DictionaryCache<T, U>.pool.Release(ref value);}
		public static ReleasePool<Dictionary<T, U>>.AcquireScope GetDictionaryScoped<T, U>() {return DictionaryCache<T, U>.pool.AcquireScoped();}
		public static ReleasePool<Dictionary<T, U>>.CountScope CheckDictionaryCountScoped<T, U>() {return DictionaryCache<T, U>.pool.CheckCountScoped();}

		/// <summary>
		/// ArrayDeque exposes its own Clear, which this pool's lambda uses to empty a deque in the
		/// same way as the standard collections.
		/// </summary>
		public static class ArrayDequeCache<T>
		{
			public static readonly ReleasePool<ArrayDeque<T>> pool = new ReleasePool<ArrayDeque<T>>(() => new ArrayDeque<T>(), null, x => x.Clear(), 0);
		}

		public static ArrayDeque<T> GetArrayDeque<T>() {return ArrayDequeCache<T>.pool.Acquire();}
		public static void ReleaseArrayDeque<T>(ref ArrayDeque<T> value) {ArrayDequeCache<T>.pool.Release(ref value);}
		public static ReleasePool<ArrayDeque<T>>.AcquireScope GetArrayDequeScoped<T>() {return ArrayDequeCache<T>.pool.AcquireScoped();}
		public static ReleasePool<ArrayDeque<T>>.CountScope CheckArrayDequeCountScoped<T>() {return ArrayDequeCache<T>.pool.CheckCountScoped();}

		public static class StringBuilderCache
		{
			/// <summary>
			/// StringBuilder.Clear empties the builder; unlike the collection pools, this lambda is
			/// the second argument and the third is null.
			/// </summary>
			public static readonly ReleasePool<StringBuilder> pool = new ReleasePool<StringBuilder>(() => new StringBuilder(), x => x.Clear(), null, 0);
		}

		public static StringBuilder GetStringBuilder() {return StringBuilderCache.pool.Acquire();}
		public static void ReleaseStringBuilder(ref StringBuilder value) {StringBuilderCache.pool.Release(ref value);}
		public static ReleasePool<StringBuilder>.AcquireScope GetStringBuilderScoped() {return StringBuilderCache.pool.AcquireScoped();}
		public static ReleasePool<StringBuilder>.AcquireScope GetStringBuilderScoped(out StringBuilder value) {var scope = StringBuilderCache.pool.AcquireScoped(); value = scope.Value; return scope;}
		public static ReleasePool<StringBuilder>.CountScope CheckStringBuilderCountScoped() {return StringBuilderCache.pool.CheckCountScoped();}

		public static class MemoryStreamCache
		{
			/// <summary>
			/// A stream is emptied by moving Position to 0 and cutting its length to 0, so bytes
			/// written by an earlier user cannot be read back from the same instance.
			/// </summary>
			public static readonly ReleasePool<MemoryStream> pool = new ReleasePool<MemoryStream>(() => new MemoryStream(), x => {x.Position = 0; x.SetLength(0);}, null, 0);
		}

		public static MemoryStream GetMemoryStream() {return MemoryStreamCache.pool.Acquire();}
		public static void ReleaseMemoryStream(ref MemoryStream value) {MemoryStreamCache.pool.Release(ref value);}
		public static ReleasePool<MemoryStream>.AcquireScope GetMemoryStreamScoped() {return MemoryStreamCache.pool.AcquireScoped();}
		public static ReleasePool<MemoryStream>.CountScope CheckMemoryStreamCountScoped() {return MemoryStreamCache.pool.CheckCountScoped();}

		/// <summary>
		/// Pools PredicateWrapper objects per closure and input type pair, using the wrapper's own
		/// Clear as the emptying lambda.
		/// </summary>
		public static class PredicateWrapperCache<TClosure, TInput>
		{
			public static readonly ReleasePool<PredicateWrapper<TClosure, TInput>> pool = new ReleasePool<PredicateWrapper<TClosure, TInput>>(() => new PredicateWrapper<TClosure, TInput>(), null, x => x.Clear(), 0);
		}

		public static PredicateWrapper<TClosure, TInput> GetPredicateWrapper<TClosure, TInput>() {return PredicateWrapperCache<TClosure, TInput>.pool.Acquire();}
		public static void ReleasePredicateWrapper<TClosure, TInput>(ref PredicateWrapper<TClosure, TInput> value) {PredicateWrapperCache<TClosure, TInput>.pool.Release(ref value);}
		public static ReleasePool<PredicateWrapper<TClosure, TInput>>.AcquireScope GetPredicateWrapperScoped<TClosure, TInput>() {return PredicateWrapperCache<TClosure, TInput>.pool.AcquireScoped();}
		public static ReleasePool<PredicateWrapper<TClosure, TInput>>.CountScope CheckPredicateWrapperCountScoped<TClosure, TInput>() {return PredicateWrapperCache<TClosure, TInput>.pool.CheckCountScoped();}

		/// <summary>
		/// Follows the predicate pool's pattern, keyed on closure and result types, with
		/// FuncWrapper.Clear emptying each wrapper.
		/// </summary>
		public static class FuncWrapperCache<TClosure, TResult>
		{
			public static readonly ReleasePool<FuncWrapper<TClosure, TResult>> pool = new ReleasePool<FuncWrapper<TClosure, TResult>>(() => new FuncWrapper<TClosure, TResult>(), null, x => x.Clear(), 0);
		}

		public static FuncWrapper<TClosure, TResult> GetFuncWrapper<TClosure, TResult>() {return FuncWrapperCache<TClosure, TResult>.pool.Acquire();}
		public static void ReleaseFuncWrapper<TClosure, TResult>(ref FuncWrapper<TClosure, TResult> value) {FuncWrapperCache<TClosure, TResult>.pool.Release(ref value);}
		public static ReleasePool<FuncWrapper<TClosure, TResult>>.AcquireScope GetFuncWrapperScoped<TClosure, TResult>() {return FuncWrapperCache<TClosure, TResult>.pool.AcquireScoped();}
		public static ReleasePool<FuncWrapper<TClosure, TResult>>.CountScope CheckFuncWrapperCountScoped<TClosure, TResult>() {return FuncWrapperCache<TClosure, TResult>.pool.CheckCountScoped();}
	}
}
