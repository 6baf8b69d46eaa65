using System;
using System.Collections.Generic;
using System.Linq;
using Priratix;
using UnityEngine;
using Xunit;

namespace Forest.Tests
{
    public class CoroutineTests
    {
        readonly List<string> log = new List<string>();

        public CoroutineTests() { TestHost.Reset(); }

        IEnumerable<IAction> Steps(Func<bool> gate)
        {
            log.Add("a");
            yield return null;
            log.Add("b");
            yield return new Until(gate);
            log.Add("c");
        }

        [Fact]
        public void NullWaitsOneFrameAndAYieldedActionIsWaitedFor()
        {
            bool open = false;
            var co = new CoroutineProcessor(Steps(() => open));
            Assert.Equal(new[] { "a" }, log);
            TaskManager.Default.Update();
            Assert.Equal(new[] { "a", "b" }, log);
            TaskManager.Default.Update();
            Assert.Equal(new[] { "a", "b" }, log);
            Assert.False(co.IsFinished);
            open = true;
            TaskManager.Default.Update();
            Assert.Equal(new[] { "a", "b", "c" }, log);
            Assert.True(co.IsFinished);
        }

        IEnumerable<IAction> UntilCanceled()
        {
            while (!CoroutineProcessor.Current.IsCanceled) {
                log.Add("tick");
                yield return null;
            }
        }

        [Fact]
        public void CancelStopsTheIterator()
        {
            var co = new CoroutineProcessor(UntilCanceled());
            TaskManager.Default.Update();
            co.Cancel();
            TaskManager.Default.Update();
            TaskManager.Default.Update();
            Assert.True(co.IsFinished);
            Assert.Equal(2, log.Count);
        }

        IEnumerable<IAction> Throws()
        {
            yield return null;
            throw new InvalidOperationException("boom");
        }

        [Fact]
        public void AnExceptionSurfacesAsTaskException()
        {
            new CoroutineProcessor(Throws());
            var ex = Assert.Throws<TaskException>(() => TaskManager.Default.Update());
            Assert.Equal("boom", ex.SubExceptions.Single().Exception.Message);
        }

        [Fact]
        public void InterpolationReachesItsEndValue()
        {
            var values = new List<Color>();
            var tween = new Interpolation<Color>(Color.black, Color.white, 0.5f, InterpolationAlgorithms.ColorLerp, values.Add);
            for (int i = 0; i < 14; ++i) {
                TaskManager.Default.Update();
            }
            Assert.False(tween.IsFinished);
            Assert.InRange(values.Last().r, 0.9f, 0.99f);
            TaskManager.Default.Update();
            Assert.True(tween.IsFinished);
            Assert.Equal(Color.white, values.Last());
        }
    }
}
