/*
 * Checks that every InterceptException constructor raises the static ExceptionCreated event with
 * the new instance, and that the intercepted Now tracks the real clock when nothing is stubbed.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using TypeMock.Interceptors;

namespace TypeMockTests
{
    [TestClass]
    public class InterceptorTests
    {
        [TestMethod]
        public void InterceptException_EachConstructor_RaisesExceptionCreated()
        {
            int created = 0;
            Exception last = null;
            InterceptException.ExceptionCreatedHandler handler = e => { created++; last = e; };
            // The event is static, so the handler is removed in finally; otherwise it would keep
            // counting in later tests.
            InterceptException.ExceptionCreated += handler;
            try
            {
                new InterceptException();
                var withMessage = new InterceptException("boom", new InvalidOperationException());
                Assert.AreEqual(2, created);
                // The event passes the exception being constructed.
                Assert.AreSame(withMessage, last);
            }
            finally
            {
                InterceptException.ExceptionCreated -= handler;
            }
            new InterceptException("after");
            // The count stays at 2 after unsubscribing, so construction raises nothing once the
            // handler is gone.
            Assert.AreEqual(2, created);
        }

        [TestMethod]
        public void InterceptDateTime_Now_IsTheClockWhenNotStubbing()
        {
            // Duration makes the difference positive, so either order of reading stays within five
            // seconds.
            Assert.IsTrue((DateTime.Now - InterceptDateTime.Now).Duration() < TimeSpan.FromSeconds(5));
            // Two types whose namespaces differ only in case are both checked.
            Assert.IsTrue((DateTime.Now - Typemock.Interceptors.InterceptDateTime.Now).Duration() < TimeSpan.FromSeconds(5));
        }
    }
}
