using System;
using System.Collections.Generic;

namespace FendeNo.Common
{
    public static class SharedProperties
    {
        /// <summary>
        /// What a capture or the app must release on closing; it is drained in LIFO order.
        /// </summary>
        public static readonly Stack<IDisposable> Disposables = new Stack<IDisposable>();
    }
}
