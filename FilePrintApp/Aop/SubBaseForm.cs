/*
 * Runs a parameterless delegate synchronously on the calling thread, with no thread marshaling and
 * no error handling.
 */
namespace FilePrintApp.Aop
{
    /// <summary>
    /// 窗体公用的委托调用
    /// </summary>
    public class SubBaseForm
    {
        public delegate void DelegateNonParmAndNonReturn();

        /// <summary>
        /// 同步执行无参无返回的方法
        /// </summary>
        public void NonParmAndNonReturnMethod(DelegateNonParmAndNonReturn method)
        {
            method();
        }
    }
}
