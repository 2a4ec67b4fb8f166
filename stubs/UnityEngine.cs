// A stand-in for Unity, the engine under the game: only the members that the plug-in calls.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public Transform transform = new Transform();

        /// <summary>
        /// Calls the method of that name on this object, whatever its access, if it declares one.
        /// </summary>
        public void SendMessage(string methodName)
        {
            // Only a parameterless method on this one object is looked for, and a missing one is
            // skipped in silence. Unity reaches every MonoBehaviour on the GameObject and by
            // default logs an error when none receives.
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
            {
                method.Invoke(this, null);
            }
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 up = new Vector3(0f, 1f, 0f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static Vector3 operator *(float d, Vector3 a)
        {
            return a * d;
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1f;
        }
    }

    public class Material
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color color)
        {
            colors[name] = color;
        }

        public Color GetColor(string name)
        {
            Color color;
            colors.TryGetValue(name, out color);
            return color;
        }
    }

    public class Renderer
    {
        public Material material = new Material();
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine("[log] " + message);
        }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
    }

    public static class Random
    {
        private static readonly System.Random generator = new System.Random();

        /// <summary>
        /// As in Unity, refused from a MonoBehaviour constructor or field initializer.
        /// </summary>
        public static float Range(float min, float max)
        {
            if (new StackTrace().GetFrames().Any(f => f.GetMethod() is ConstructorInfo c && typeof(MonoBehaviour).IsAssignableFrom(c.DeclaringType)))
            {
                throw new InvalidOperationException("Random.Range was called while a MonoBehaviour was being made; call it from Start instead.");
            }
            // The result stays below max, unlike Unity's float Range, which can return max itself.
            return min + (float)generator.NextDouble() * (max - min);
        }
    }
}
