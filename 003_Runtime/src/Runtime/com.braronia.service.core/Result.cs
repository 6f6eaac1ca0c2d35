/*
 * Models the outcome of a call as either a value or an error, with a single _ok flag saying which
 * one is held. Setting Value or Data marks the result as ok, while setting Error through the
 * interface marks it as failed, so the last setter used decides the state. The Ok/Err factories
 * and the Success/Failure subclasses build each state, and Unwrap, UnwrapOr, Map and Match read
 * it. Failure<E> is the richer error payload, whose Message falls back through description,
 * exception and error kind. Answer and Observables are thin forwarding wrappers around the Result
 * factories and UniRx's Observable.
 */
using System;
using UniRx;

namespace BraroNia.Services.Core
{
    /// <summary>The result of an SDK call: a value, or an error of type E.</summary>
    public class Result<T, E> : IResult<T, E>
    {
        /// <summary>
        /// False by default, so a Result made by the parameterless constructor counts as an error
        /// with a default _error until Value is set.
        /// </summary>
        private bool _ok;
        private T _value;
        private E _error;

        public Result()
        {
        }

        protected Result(T value)
        {
            // Goes through the setter so that _ok becomes true.
            Value = value;
        }

        /// <summary>
        /// The unused bool only separates this overload from Result(T value) when T and E are the
        /// same type, as in Result&lt;string, string&gt;.
        /// </summary>
        protected Result(E error, bool _)
        {
            ((IResult<T, E>)this).Error = error;
        }

        public bool HasValue => _ok;

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                // Setting Value after an error flips the result to ok but leaves the old _error in
                // the field.
                _ok = true;
            }
        }

        /// <summary>
        /// An alias of Value; assigning it also marks the result ok.
        /// </summary>
        public T Data
        {
            get => _value;
            set => Value = value;
        }

        /// <summary>
        /// Implemented explicitly, so code can only set an error after casting to IResult&lt;T,
        /// E&gt;.
        /// </summary>
        E IResult<T, E>.Error
        {
            get => _error;
            set
            {
                _error = value;
                _ok = false;
            }
        }

        public bool IsOk() => _ok;

        public T UnwrapOr(T defaultValue) => _ok ? _value : defaultValue;

        public T Unwrap()
        {
            if (_ok) return _value;
            // When E is an Exception it becomes the inner exception; otherwise the inner exception
            // is null and only the error's ToString appears in the message.
            throw new InvalidOperationException($"Unwrap on an error result: {_error}", _error as Exception);
        }

        public IResult<TR, E> Map<TR>(Func<T, TR> func)
        {
            // On error, func is never called, and the same error is carried into the new value
            // type.
            return _ok ? Result<TR, E>.Ok(func(_value)) : Result<TR, E>.Err(_error);
        }

        public TR Match<TR>(Func<T, TR> ok, Func<E, TR> err) => _ok ? ok(_value) : err(_error);

        public static IResult<T, E> Ok(T value) => new Result<T, E> { Value = value };

        /// <summary>
        /// Passing false selects the error constructor instead of the value one.
        /// </summary>
        public static IResult<T, E> Err(E error) => new Result<T, E>(error, false);

        public static IResult<T, E> Error(E error) => Err(error);

        /// <summary>
        /// For example, Ok(5) prints "Ok(5)" and Err(Timeout) prints "Err(Timeout)".
        /// </summary>
        public override string ToString() => _ok ? $"Ok({_value})" : $"Err({_error})";
    }

    public class Success<T, E> : Result<T, E>
    {
        public Success(T value) : base(value)
        {
        }
    }

    /// <summary>A call that answered with a value (the failed case is Failure&lt;T&gt; carrying what came back).</summary>
    public class Success<T>
    {
        public Success(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }

    public class Failure<T, E> : Result<T, E>
    {
        public Failure(E error) : base(error, false)
        {
        }
    }

    /// <summary>Error payload of a failed result: a kind of error plus what is known about it.</summary>
    public class Failure<E>
    {
        public class KindAndMessage
        {
            public readonly E Kind;
            public readonly string ReferenceId;
            public readonly string Message;

            public KindAndMessage(E kind, string referenceId, string message)
            {
                Kind = kind;
                ReferenceId = referenceId;
                Message = message;
            }
        }

        public Failure()
        {
        }

        /// <summary>
        /// Kind maps to Error and Message maps to Description; Exception stays null and Retryable
        /// stays false.
        /// </summary>
        public Failure(KindAndMessage kindAndMessage)
        {
            Error = kindAndMessage.Kind;
            ReferenceId = kindAndMessage.ReferenceId;
            Description = kindAndMessage.Message;
        }

        public Failure(E error, Exception exception, bool retryable, string description)
        {
            Error = error;
            Exception = exception;
            Retryable = retryable;
            Description = description;
        }

        public E Error { get; set; }

        public E Type => Error;

        public string ReferenceId { get; set; }

        public string Description { get; set; }

        public object Details { get; set; }

        public Exception Exception { get; set; }

        public bool Retryable { get; set; }

        /// <summary>
        /// Takes the first non-null of these: with Description and Exception both null and Error
        /// Timeout, Message is "Timeout".
        /// </summary>
        public string Message => Description ?? Exception?.Message ?? Error?.ToString();

        public string LocalizationMessage => Message;

        /// <summary>
        /// With only Error set to Timeout, this prints "Timeout: Timeout".
        /// </summary>
        public override string ToString() => $"{Error}: {Message}";
    }

    public static class Answer
    {
        public static IResult<T, E> Ok<T, E>(T value) => Result<T, E>.Ok(value);

        public static IResult<T, E> Err<T, E>(E error) => Result<T, E>.Err(error);
    }

    public static class Observables
    {
        /// <summary>
        /// The value is emitted on the given scheduler, followed by completion.
        /// </summary>
        public static IObservable<T> Return<T>(T value, IScheduler scheduler) => Observable.Return(value, scheduler);

        public static IObservable<T> Empty<T>() => Observable.Empty<T>();

        public static IObservable<T> Throw<T>(Exception error) => Observable.Throw<T>(error);

        /// <summary>
        /// Emits true once and then completes.
        /// </summary>
        public static IObservable<bool> ReturnTure() => Observable.Return(true);
    }

    public static class ErrorUtility
    {
        /// <summary>What a SKU-list observer gets before the list itself: no result yet (null).</summary>
        public static readonly IResult<System.Collections.Generic.List<BraroNia.Payment.V1.SKU>, Failure<BraroNia.Services.Accounts.Features.ListSkuErrorKind>> NeverCompleteObservable = null;
    }

    public enum RequestErrorKind
    {
        Unknown,
        Timeout,
        Custom,
        NotReachable
    }
}
