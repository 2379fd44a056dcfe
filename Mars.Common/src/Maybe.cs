/*
 * Wraps an optional value in a struct whose default is Nothing. The constructor and the implicit
 * conversion from T decide presence with a null check, and Do, Bind, Map and Match run their
 * callback only on a present value.
 */
using System;

namespace Mars.Common
{
	/// <summary>
	/// A value that may be missing. Nothing equals neither true nor false, so "== true" holds only
	/// for a present true.
	/// </summary>
	public struct Maybe<T>
	{
		private readonly T value;

		public static readonly Maybe<T> Nothing = new Maybe<T>();

		public Maybe(T value)
		{
			this.value = value;
			// For a value type T this is always true, so new Maybe<int>(0) holds 0; only a null
			// reference or null nullable gives Nothing.
			HasValue = value != null;
		}

		public bool HasValue { get; private set; }

		public T Value
		{
			get
			{
				if (!HasValue)
					throw new InvalidOperationException("Maybe has no value");
				return value;
			}
		}

		public static implicit operator Maybe<T>(T value)
		{
			return new Maybe<T>(value);
		}

		/// <summary>
		/// Nothing compared with any T gives false, so Nothing == true and Nothing == false are
		/// both false, and both != tests are true.
		/// </summary>
		public static bool operator ==(Maybe<T> maybe, T other)
		{
			return maybe.HasValue && Equals(maybe.value, other);
		}

		public static bool operator !=(Maybe<T> maybe, T other)
		{
			return !(maybe == other);
		}

		public override bool Equals(object obj)
		{
			return obj is Maybe<T> && ((Maybe<T>)obj).HasValue == HasValue && (!HasValue || Equals(((Maybe<T>)obj).value, value));
		}

		public override int GetHashCode()
		{
			return HasValue ? value.GetHashCode() : 0;
		}

		public Maybe<T> Do(Action<T> action)
		{
			if (HasValue)
				action(value);
			return this;
		}

		public Maybe<TResult> Bind<TResult>(Func<T, Maybe<TResult>> bind)
		{
			return HasValue ? bind(value) : Maybe<TResult>.Nothing;
		}

		public Maybe<TResult> Map<TResult>(Func<T, TResult> map)
		{
			// The result converts implicitly to Maybe<TResult>, so a map that returns null yields
			// Nothing.
			return HasValue ? map(value) : Maybe<TResult>.Nothing;
		}

		public TResult Match<TResult>(Func<T, TResult> some, Func<TResult> none)
		{
			return HasValue ? some(value) : none();
		}
	}

	public static class MaybeExtensions
	{
		/// <summary>
		/// Null becomes Nothing.
		/// </summary>
		public static Maybe<T> ToMaybe<T>(this T value)
		{
			return new Maybe<T>(value);
		}
	}
}
