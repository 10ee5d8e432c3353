// Replacement for the UniRx library (not the original): the observables the game's network calls
// use, on System.IObservable<T>. Web requests run on .NET's HttpClient; their results are handed to
// the player loop, which delivers them before simulated time moves on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx
{
    /// <summary>
    /// Each subscription to a web request sends it anew. Send registers an open operation with
    /// PlayerLoop before the background task starts, then closes it with a callback. That callback
    /// reports a timeout or error, or else the value followed by completion. The operators wrap
    /// observers in AnonymousObserver, and WhenAll places the values by source index.
    /// </summary>
    public class WWWErrorException : Exception
    {
        public string RawErrorMessage { get; }
        public WWW WWW { get; }

        public WWWErrorException(WWW www, string errorMessage) : base(errorMessage)
        {
            WWW = www;
            RawErrorMessage = errorMessage;
        }
    }

    internal class AnonymousObserver<T> : IObserver<T>
    {
        readonly Action<T> onNext;
        readonly Action<Exception> onError;
        readonly Action onCompleted;

        public AnonymousObserver(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) { onNext(value); }
        public void OnError(Exception error) { onError(error); }
        public void OnCompleted() { onCompleted(); }
    }

    internal class AnonymousObservable<T> : IObservable<T>
    {
        readonly Action<IObserver<T>> subscribe;
        public AnonymousObservable(Action<IObserver<T>> subscribe) { this.subscribe = subscribe; }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            subscribe(observer);
            return new Subscription();
        }
    }

    internal class Subscription : IDisposable
    {
        /// <summary>
        /// Disposing does nothing here, so a request cannot be cancelled this way; in UniRx,
        /// disposing the subscription to a web request aborts it.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>One web request, sent when subscribed.</summary>
    internal class WWWObservable : IObservable<WWW>
    {
        readonly string url;
        readonly WWWForm form;
        readonly Dictionary<string, string> headers;
        readonly IProgress<float> progress;

        public WWWObservable(string url, WWWForm form, Dictionary<string, string> headers, IProgress<float> progress)
        {
            this.url = url;
            this.form = form;
            this.headers = headers;
            this.progress = progress;
        }

        public IDisposable Subscribe(IObserver<WWW> observer) { return Send(observer, null); }

        internal IDisposable Send(IObserver<WWW> observer, TimeSpan? timeout)
        {
            var www = new WWW(url);
            PlayerLoop.BeginOperation();
            Task.Run(async () =>
            {
                await www.SendAsync(form, headers, timeout);
                PlayerLoop.EndOperation(() =>
                {
                    if (www.timedOut) observer.OnError(new TimeoutException());
                    else if (www.error != null) observer.OnError(new WWWErrorException(www, www.error));
                    else
                    {
                        // Progress is reported only once, at 1, and only on success; UniRx reports
                        // download progress as the request runs.
                        progress?.Report(1);
                        observer.OnNext(www);
                        observer.OnCompleted();
                    }
                });
            });
            return new Subscription();
        }
    }

    public static class ObservableWWW
    {
        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return new WWWObservable(url, null, headers, progress);
        }

        public static IObservable<WWW> PostWWW(string url, WWWForm content, Dictionary<string, string> headers = null, IProgress<float> progress = null)
        {
            return new WWWObservable(url, content, headers, progress);
        }
    }

    public static class Observable
    {
        public static IObservable<T> Return<T>(T value)
        {
            return new AnonymousObservable<T>(observer =>
            {
                observer.OnNext(value);
                observer.OnCompleted();
            });
        }

        public static IObservable<T[]> WhenAll<T>(params IObservable<T>[] sources) { return WhenAll((IEnumerable<IObservable<T>>)sources); }

        /// <summary>The last value of each source, in order, once all have completed; the first error otherwise.</summary>
        public static IObservable<T[]> WhenAll<T>(IEnumerable<IObservable<T>> sources)
        {
            return new AnonymousObservable<T[]>(observer =>
            {
                List<IObservable<T>> list = sources.ToList();
                var values = new T[list.Count];
                int completed = 0;
                bool failed = false;
                if (list.Count == 0)
                {
                    observer.OnNext(values);
                    observer.OnCompleted();
                    return;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    int index = i;
                    list[i].Subscribe(new AnonymousObserver<T>(
                        x => values[index] = x,
                        e =>
                        {
                            if (failed) return;
                            failed = true;
                            observer.OnError(e);
                        },
                        () =>
                        {
                            if (failed || ++completed < list.Count) return;
                            observer.OnNext(values);
                            observer.OnCompleted();
                        }));
                }
            });
        }

        /// <summary>A web request that has not answered in time ends with a TimeoutException.</summary>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime)
        {
            if (source is WWWObservable request)
            {
                return new AnonymousObservable<T>(observer => request.Send((IObserver<WWW>)observer, dueTime));
            }
            // Any source other than a web request is returned unchanged, with no time limit;
            // UniRx's Timeout applies to every observable.
            return source;
        }

        /// <summary>An error of the given type runs the action and ends the sequence quietly.</summary>
        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction) where TException : Exception
        {
            return new AnonymousObservable<T>(observer => source.Subscribe(new AnonymousObserver<T>(
                observer.OnNext,
                e =>
                {
                    if (e is TException handled)
                    {
                        errorAction(handled);
                        observer.OnCompleted();
                    }
                    else observer.OnError(e);
                },
                observer.OnCompleted)));
        }

        public static IObservable<TR> Select<T, TR>(this IObservable<T> source, Func<T, TR> selector)
        {
            return new AnonymousObservable<TR>(observer => source.Subscribe(new AnonymousObserver<T>(
                x =>
                {
                    TR result;
                    try { result = selector(x); }
                    catch (Exception e)
                    {
                        observer.OnError(e);
                        return;
                    }
                    observer.OnNext(result);
                },
                observer.OnError,
                observer.OnCompleted)));
        }
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            // Errors are logged here; in UniRx, Subscribe with only onNext rethrows the error.
            return source.Subscribe(onNext, Debug.LogException);
        }

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError)
        {
            return source.Subscribe(new AnonymousObserver<T>(onNext, onError, () => { }));
        }
    }
}
