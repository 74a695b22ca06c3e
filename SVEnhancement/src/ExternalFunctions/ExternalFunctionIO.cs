/*
 * Loads JSON lists of plugin and user function descriptions from folders, can write them back, and
 * turns them into operators. LoadPIDS and LoadFIDS fill the two lists this instance keeps, and
 * ExtractOps only sees what was loaded before it runs. ExtractOps returns plugin operators and
 * non-measurement user operators. Measurement user operators are registered with MeasureOpManager
 * instead of being returned.
 */
using PluginInterface;
using PluginInterface_m;
using ValbeVio.MainGUI;
using ValbeVio.SVEnhancement.ExternalFunctions.Operators;
using ValbeVio.SVMeasurement.MeasurementOperations;
using DravoNia.Imaging;
using DravoNia.Modeling;
using DravoNia.Utility;
using System.Collections.Generic;
using System.IO;

namespace ValbeVio.SVEnhancement.ExternalFunctions
{
    public sealed class ExternalFunctionIO
    {
        #region 001 屬性與變數

        /// <summary>
        /// Created when the class is first used and returned by Instance, though the public
        /// constructor still allows other instances with their own lists.
        /// </summary>
        static readonly ExternalFunctionIO instance = new ExternalFunctionIO();

        public static ExternalFunctionIO Instance
        {
            get
            {
                return instance;
            }
        }

        List<ExternalFunction> pluginFunctions = new List<ExternalFunction>();

        List<ExternalUserFunction> externalUserFunctions = new List<ExternalUserFunction>();

        List<IOperator> pluginOperators = new List<IOperator>();

        List<IOperator> userOperators = new List<IOperator>();

        #endregion

        #region 002 方法與事件

        public ExternalFunctionIO()
        {

        }

        /// <summary>
        /// Reads every *.PID file in the folder and appends each deserialized list; files that
        /// deserialize to null are skipped. Nothing is cleared, so the result is true whenever the
        /// list holds any entry, including entries from earlier calls. It is false for a missing
        /// folder.
        /// </summary>
        public bool LoadPIDS(string rootPath)// 是否讀取PID檔成功
        {
            if (!Directory.Exists(rootPath))
                return false;
            DirectoryInfo dInfo = new DirectoryInfo(rootPath);
            foreach (FileInfo file in dInfo.GetFiles("*.PID"))
            {
                List<ExternalFunction> temp = JsonUtil.deserializeFromJSON(file.FullName, typeof(List<ExternalFunction>)) as List<ExternalFunction>;
                if (temp != null)
                    pluginFunctions.AddRange(temp);
            }
            return pluginFunctions.Count > 0;
        }

        /// <summary>
        /// Same pattern as LoadPIDS, applied to *.FID files and the user function list.
        /// </summary>
        public bool LoadFIDS(string rootPath)// 是否讀取FID檔成功
        {
            if (!Directory.Exists(rootPath))
                return false;
            DirectoryInfo dInfo = new DirectoryInfo(rootPath);
            foreach (FileInfo file in dInfo.GetFiles("*.FID"))
            {
                List<ExternalUserFunction> temp = JsonUtil.deserializeFromJSON(file.FullName, typeof(List<ExternalUserFunction>)) as List<ExternalUserFunction>;
                if (temp != null)
                    externalUserFunctions.AddRange(temp);
            }
            return externalUserFunctions.Count > 0;
        }

        /// <summary>
        /// Writes the whole plugin list, including entries from every folder loaded so far, to one
        /// file at the given path.
        /// </summary>
        public void SavePIDS(string absolutePath)
        {
            JsonUtil.serializeToJSON(pluginFunctions, absolutePath);
        }

        public void SaveFIDS(string absolutePath)
        {
            JsonUtil.serializeToJSON(externalUserFunctions, absolutePath);
        }
        /// <summary>
        /// 將讀進來的PID所提供的外部Function(PID.Function<函數名稱ER ) 依功能分類為1.量測使用   2.建立影像使用 並分別建立相對應的類別及Operator提供Svip使用
        /// </summary>
        /// <returns></returns>
        public List<IOperator> ExtractOps()
        {
            List<IOperator> pops = new List<IOperator>();
            foreach (ExternalFunction pfunc in pluginFunctions)
            {
                pops.Add(new ValbeVio.SVEnhancement.ExternalFunctions.Operators.PluginOperator(pfunc));
            }

            foreach (var item in externalUserFunctions)
            {
                // The operator is built before the DLL lookup but is kept only if the lookup
                // succeeds. A user function whose DLL is not found yields no operator at all.
                UserFunctionOperator op = item.IsMeasurement ? new UserMeasurementOperator(item) : new UserFunctionOperator(item);

                Plugin_m pRef = null;
                // For example, DLLName Foo resolves to Foo.dll under GlobalInfo.UserPluginDLLPath,
                // and the DLL name, function name and FIDType are passed along with that path.
                string dllPath = Path.Combine(GlobalInfo.UserPluginDLLPath, item.DLLName + ".dll");
                pRef = PluginUtil_m.GetPluginInFolder(dllPath, item.DLLName, item.Name, item.FIDType);
                if (pRef != null)// Get使用者自定義的外部函數(FIDS)dll,若不為空
                {
                    op.PluginRef = pRef;// 如果pRef!=null,把上面拿到的Reference放到Fids自訂元件(Op)
                    if (item.IsMeasurement)
                    {
                        MeasureOpManager.AddMeasureOp(op);// 把這個元件(op)放到量測元件清單
                        if (item.MeasurementType != DegreeCombo.Empty)// 把這個元件(op)的量測類型追加進DataManager的degreeHint屬性(量測類型Dictionary<string, DegreeCombo> degreeHint)
                        {
                            DataManager.SetDegreeHint(op.Name, item.MeasurementType);
                        }

                    }
                    else
                    {
                        pops.Add(op);// 把原來的元件放到一般清單
                    }
                }
            }

            return pops;
        }

        public void setOperatorFromExternalUserFunction()
        {
        }

        #endregion
    }
}
