/*
 * Converts an S value to T through an expression-tree ConvertChecked lambda, compiled once per S
 * and T pair and kept in Cache<S>.caster, so numeric overflow throws.
 */
using System;
using System.Linq.Expressions;

namespace Ixretec.SystemCore
{
	public static class CastTo<T>
	{
		public static T From<S>(S s)
		{
			return Cache<S>.caster(s);
		}

		private static class Cache<S>
		{
			public readonly static Func<S, T> caster = Get();
			static Func<S, T> Get()
			{
				var p = Expression.Parameter(typeof(S), "a");
				var c = Expression.ConvertChecked(p, typeof(T));
				return Expression.Lambda<Func<S, T>>(c, p).Compile();
			}
		}
	}
}
