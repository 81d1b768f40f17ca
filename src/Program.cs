/*
 * Command-line entry point: it writes the result, or the error message, to the console and returns
 * 0 on success and 1 on any failure. The first argument picks the action: a public method declared
 * on ImportControl is tried first, then BatchExport, then an ApiName member. The optional second
 * argument is a JSON string that is passed through unchanged.
 */
using CallaRa.Import.BLL;
using CallaRa.Import.Model.Enumeration;
using System;
using System.Reflection;

namespace CallaRa.Import
{
    /// <summary>
    /// 启动：代替网页调用控件，mono CallaRa.Import.exe 名称 [json]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("用法：CallaRa.Import.exe <ImportControl的方法|BatchExport|ApiName> [json]");
                return 1;
            }
            string name = args[0];
            string json = args.Length > 1 ? args[1] : string.Empty;
            try
            {
                object result;
                ApiName api;
                // DeclaredOnly leaves out inherited members such as ToString. Names match
                // case-sensitively.
                var method = typeof(ImportControl).GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (method != null)
                {
                    // A method without parameters gets no arguments; any other method gets json as
                    // its only argument.
                    result = method.Invoke(new ImportControl(), method.GetParameters().Length == 0 ? new object[0] : new object[] { json });
                }
                else if (name == "BatchExport")
                {
                    result = new BatchExportBLL().BatchExport(json);
                }
                else if (Enum.TryParse(name, out api) && Enum.IsDefined(typeof(ApiName), api))
                {
                    // Enum.TryParse also accepts numeric text such as "3". IsDefined then rejects
                    // a number that has no named member.
                    result = new ImportControl(api).GetResponse(json, api);
                }
                else
                {
                    throw new Exception(string.Format("没有“{0}”", name));
                }
                Console.WriteLine(result);
                return 0;
            }
            catch (Exception ex)
            {
                // Reflection wraps an exception thrown inside the invoked method in
                // TargetInvocationException; unwrapping it prints the method's own message.
                Console.WriteLine((ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message);
                return 1;
            }
        }
    }
}
