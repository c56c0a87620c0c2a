/*
 * Loads Newtonsoft.Json.dll from the application base directory at run time and calls
 * JsonConvert's serialize and deserialize methods through reflection, behind a lazily created
 * shared instance. The constructor fails at once if the file or the JsonConvert type cannot be
 * found. Each reflected MethodInfo is looked up on first use under a shared lock and then cached
 * on the instance. SerializeObject2 instead calls the compile-time referenced library directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace JALVINO.Client
{
    public class JsonProxy
    {
        /// <summary>
        /// Created on first access, so the first caller may get the exception thrown by the
        /// constructor when the library file is absent.
        /// </summary>
        public static JsonProxy Instance
        {
            get
            {
                if (instance == null)
                    instance = new JsonProxy();
                return instance;
            }
        }
        private Assembly _newton = null;
        private Type _typeConvert = null;
        private MethodInfo serializeHandler = null;
        private MethodInfo deserializeHandler = null;
        private static JsonProxy instance = null;
        /// <summary>
        /// Static, so every instance shares it for the one-time method lookups.
        /// </summary>
        private static object LOCK_ITEM = new object();

        public JsonProxy()
        {
            if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Newtonsoft.Json.dll")))
            {
                throw new Exception("Newtonsoft.Json.dll文件缺失，无法加载点餐数据");
            }
            _newton = Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Newtonsoft.Json.dll"));
            _typeConvert = _newton.GetTypes().FirstOrDefault(x => x.Name == "JsonConvert");
            if (_typeConvert == null)
            {
                throw new Exception("无法加载JsonConvert，无法加载点餐数据");
            }
        }
        public string SerializeObject(object obj)
        {
            if (serializeHandler == null)
            {
                lock (LOCK_ITEM)
                {
                    // Checked again inside the lock so only one caller performs the lookup; the
                    // overload taking a single object parameter is chosen.
                    if (serializeHandler == null)
                        serializeHandler = _typeConvert.GetMethod("SerializeObject",new Type[] {typeof(object)});
                }   
            }
            object ret = serializeHandler.Invoke(null, new object[] { obj });
            // A null result from the library becomes an empty string rather than null.
            return ret == null ? "" : ret.ToString();
        }

        public T DeserializeObject<T>(string value) where T : class
        {
            if (deserializeHandler == null)
            {
                lock (LOCK_ITEM)
                {
                    if (deserializeHandler == null)
                    {
                        IEnumerable<MethodInfo> methods = _typeConvert.GetMethods().Where(x => x.Name == "DeserializeObject");
                        foreach (MethodInfo method in methods)
                        {
                            if (method.GetParameters().Length == 1)
                            {
                                // Matching a return type named "T" keeps the generic
                                // DeserializeObject<T>(string) and skips the non-generic
                                // single-argument overload, whose return type is Object.
                                if (method.ReturnType.Name=="T")
                                {
                                    deserializeHandler = method;
                                    break;
                                }
                            }
                        }
                    }
                }   
            }
            // The cached open generic method is closed over the caller's T on every call; because
            // T is a class, a null result casts to null.
            return (T)deserializeHandler.MakeGenericMethod(typeof(T)).Invoke(null, new object[] { value});
        }

        public string SerializeObject2(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);  
        }
    }
}
