/*
 * Loads an assembly by file path or by name and creates a component from it, using the file and
 * type name held in a UTComponentModel. Create calls GetAssembly first and then asks the loaded
 * assembly for an instance of the named type. Any failure on the way, from loading or from
 * creating the instance, reaches the caller as a ComponentCreateException that keeps the original
 * exception as its inner exception.
 */
using System;
using System.Reflection;
using BrivaTec.Core.ComponentModel;

namespace BrivaTec.Core
{
    class ComponentFactory
    {
        /// <summary>
        /// A rooted path is loaded with LoadFile. Anything else has its directory and a .dll or .exe
        /// extension stripped and is loaded by name, for example "plugins\\A.dll" becomes "A"; a
        /// dotted or full assembly name is kept whole.
        /// </summary>
        protected static Assembly GetAssembly(string assemblyNameOrPath)
        {
            // Declared outside the try so that the catch can report which path or name was being
            // loaded when the failure happened.
            string path = string.Empty;
            try
            {
                Assembly newAssembly;
                if (System.IO.Path.IsPathRooted(assemblyNameOrPath)) // 带 路径的是长路径
                {
                    path = assemblyNameOrPath;
                    newAssembly = System.Reflection.Assembly.LoadFile(path);
                }
                else // 不带 路径的是短路径或全程名
                {
                    path = System.IO.Path.GetFileName(assemblyNameOrPath);
                    // The extension test ignores case, so "Tools.Main.DLL" also becomes
                    // "Tools.Main", while "Tools.Json" keeps its ".json" suffix.
                    string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
                    if (extension == ".dll" || extension == ".exe")
                    {
                        path = System.IO.Path.GetFileNameWithoutExtension(path);
                    }
                    newAssembly = System.Reflection.Assembly.Load(path);
                }
                return newAssembly;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("加载程序集出错，AssemblyPath:{0}", path)
                    , ex);
            }
        }
        /// <summary>
        /// Every exception is rethrown as ComponentCreateException with the inner message copied,
        /// so callers only need to catch one exception type.
        /// </summary>
        public static IComponent Create(UTComponentModel utModel)
        {
            try
            {
                Assembly assembly = ComponentFactory.GetAssembly(utModel.File);
                if (assembly == null)
                {
                    throw new Exception(string.Format("未找到程序集[{0}]", utModel.File));
                }
                // CreateInstance returns null when the assembly has no type of that name, and the
                // cast passes the null through, so Create can return null.
                return (IComponent)assembly.CreateInstance(utModel.TypeName);
            }
            catch (Exception ex)
            {
                throw new ComponentCreateException(ex.Message, ex);
            }
        }
    }
    /// <summary>
    /// Thrown by ComponentFactory.Create and wraps the real cause as its inner exception.
    /// </summary>
    [Serializable()]
    public class ComponentCreateException : System.ApplicationException
    {
        public ComponentCreateException()
            : base()
        {
        }

        public ComponentCreateException(string message)
            : base(message)
        {
        }

        public ComponentCreateException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
