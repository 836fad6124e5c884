/*
 * Loads an assembly from a file path at run time, finds a class by its namespace and name, creates
 * an instance with its parameterless constructor and calls one of its public methods by name,
 * returning that method's result. A missing method or a caught NullReferenceException is reported
 * through ShowMessageBox, and the call then returns the boxed integer 0.
 */
using System;
using System.Reflection;
using Calleno.MMICommon;

namespace FENVIRIA
{
    public class FENVIRIA
    {
        /// <summary>
        /// Static, so it is shared by all instances and replaced on every Invoke call; it holds
        /// only the assembly loaded most recently.
        /// </summary>
        private static System.Reflection.Assembly MyAssembly;

        /// <summary>
        /// 动态库使用方法
        /// </summary>
        /// <param name="lpFileName">动态库文件所在路径</param>
        /// <param name="Namespace">动态库文件命名空间</param>
        /// <param name="ClassName">动态库类名</param>
        /// <param name="lpProcName">动态库类内方法名称</param>
        /// <param name="ObjArray_Parameter">动态库方法参数</param>
        /// <returns></returns>
        public object Invoke(string lpFileName, string Namespace, string ClassName, string lpProcName, object[] ObjArray_Parameter)
        {
            try
            {
                //声明一个程序集将要对象dll文件进行操作
                //动态装载程序集
                MyAssembly = System.Reflection.Assembly.LoadFrom(lpFileName);
                //遍历程序集内部的类
                foreach(Type ttType in MyAssembly.GetTypes())
                {
                    //判断程序集命名空间及类名是否正确
                    if(ttType.Namespace == Namespace && ttType.Name == ClassName)
                    {  
                        //找到类内部匹配的方法
                        MethodInfo mi = ttType.GetMethod(lpProcName);
                        //判断方法是否为空
                        if (mi != null)
                        {
                            //创建类的实例
                            object o = Activator.CreateInstance(ttType);
                            //返回匹配的结果
                            return mi.Invoke(o, ObjArray_Parameter);
                        }
                        else
                        {
                            // The type matched but has no public method of that name, so the loop
                            // goes on to the other types.
                            ShowMessageBox.Show("Dll Load Error !");
                        }
                    }
                }
            }
            catch (NullReferenceException ex)
            {
                ShowMessageBox.Show(ex.Message);
            }
           

            // Reached when no type matches, when the matching type lacks the method, or after a
            // NullReferenceException; other exceptions, such as a file that cannot be loaded,
            // propagate to the caller.
            return 0;
        }        
    }
}
