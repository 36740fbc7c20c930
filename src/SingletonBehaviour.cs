/*
 * Gives each subclass T one shared instance. The first instance to wake keeps itself alive across
 * scene loads. Later instances are only disabled, and only an enabled instance runs AwakeInternal.
 * Instance falls back to searching the scene, then to creating a new GameObject.
 */
using System;
using UnityEngine;

namespace WelneLio
{
    public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        private static readonly string SingletonName = typeof(T).Name + " Singleton";
        private static T _instance;

        protected void Awake()
        {
            // Unity's null check means a destroyed earlier instance lets this one take over.
            if (_instance == null)
            {
                _instance = (T)this;
                DontDestroyOnLoad(this);
            }
            else
            {
                enabled = false;
            }
            if (enabled) Invoke(AwakeInternal);
        }

        protected virtual void AwakeInternal()
        {
        }

        /// <summary>
        /// Exceptions from the action are reported to the application instead of reaching Unity.
        /// </summary>
        protected void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception unhandledException)
            {
                GeneratedCommon.ApplicationModel.Application.Current.ReportUnhandledException(unhandledException);
            }
        }

        public static T Instance
        {
            get
            {
                var instance = _instance;
                // ReferenceEquals skips Unity's overloaded equality, so the lookup runs only while
                // the field was never set.
                if (object.ReferenceEquals(instance, null))
                {
                    instance = FindOrCreateInstance();
                    _instance = instance;
                }

                return instance;
            }
        }

        private static T FindOrCreateInstance()
        {
            var objectFromScene = FindObjectOfType<T>();
            if (objectFromScene == null)
            {
                // AddComponent runs the new component's Awake, which stores it as the instance as
                // well.
                return new GameObject(SingletonName).AddComponent<T>();
            }
            return objectFromScene;
        }
    }
}
