using System;
using System.IO;
using Priratix;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Forest.Tests
{
    /// <summary>A fresh engine with its own data folder, and the Application object as the scene holds it.</summary>
    public static class TestHost
    {
        public static void Reset()
        {
            EngineHost.Reset();
            EngineHost.DataPath = Path.Combine(Path.GetTempPath(), "forest-tests", Guid.NewGuid().ToString("N"));
            TaskManager.Default = new TaskManager("Test");
        }

        /// <summary>Creates Priratix.Application with the IApplication component T, like the scene's loading does.</summary>
        public static T StartApplication<T>() where T : Component
        {
            Reset();
            var go = new GameObject("Application");
            go.SetActive(false);
            var app = go.AddComponent<T>();
            go.AddComponent<Priratix.Application>();
            go.SetActive(true);
            return app;
        }
    }
}
