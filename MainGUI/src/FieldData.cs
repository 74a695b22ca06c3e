/*
 * Builds the list of feature names a field can report. If the field has trajectories, the names
 * come from the statistical measures of its first trajectory. Otherwise they are all the measures
 * of the first object tagged as primary. GetFOVFeatures picks one of the two list builders, then
 * drops every name ending in "$". Failures come back as null or false, and some of them are logged
 * through TryToLog, which swallows any error raised while logging.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Utility.Enums;

namespace ValbeVio.MainGUI
{
    public class FieldData
    {
        #region Protected Members

        /// <summary>
        /// Shared messenger that both list builders use for their error messages, under the
        /// category "FieldInfo".
        /// </summary>
        protected static LogMessenger Msg = new LogMessenger("FieldInfo");

        #endregion

        #region Public Static Methods

        /// <summary>
        /// 获取FOV的特征参数列表
        /// </summary>        
        /// <param name="fov"></param>
        /// <returns></returns>
        public static string[] GetFOVFeatures(Field fov)
        {
            if (fov == null)
                return null;
            // 获取区域特征参数列表
            List<string> featList = new List<string>();
            
            // A field with trajectories is described by trajectory statistics instead of
            // per-object measures; both branches return null on any failure.
            if (fov.HasTrajectories)
            {
                if (!GetFOVTrajectoryFeatureList(fov, ref featList))
                    return null;
            }
                
            else 
            {
                if (!GetFOVFeatureList(fov, ref featList))
                    return null;
            }              
            // Loop over a copy, because removing from featList while enumerating featList itself
            // would throw. For example, ["Area","Id$","Perim"] becomes ["Area","Perim"]; a
            // duplicated "$" name is removed once per occurrence.
            string[] featArray = featList.ToArray();
            foreach (string feature in featArray)
            {
                if (feature.EndsWith("$"))
                {
                    featList.Remove(feature);
                }
            }
            return featList.ToArray();
        }

        /// <summary>
        /// 获取FOV的Trajectory-特征参数列表
        /// </summary>        
        /// <param name="fov"></param>
        /// <param name="featList"></param>
        /// <returns></returns>
        public static bool GetFOVTrajectoryFeatureList(Field fov, ref List<string> featList)
        {
            // Measures are appended to the caller's list; the list itself is never replaced.
            if (fov == null || featList == null)
                return false;
            // 获取第一轨迹下的特征参数
            Feature[] trajFeatures = fov.GetTrajectoriesArray();
            if (trajFeatures == null || trajFeatures.Length == 0)
            {
                TryToLog(Msg, LogMessageType.Error, String.Format("No trajectories available for FOV ({0}).", fov.Name));
                return false;
            }
            // Only the first trajectory is queried, so its measure names stand for the whole
            // field.
            string[] measures = DataManager.Instance.GetStatMeasures(trajFeatures[0], false);
            if (measures.Length <= 0)
            {
                TryToLog(Msg, LogMessageType.Error, String.Format("No trajectory features available for FOV ({0}).", fov.Name));
                return false;
            }
            featList.AddRange(measures);
            return true;
        }

        /// <summary>
        /// 获取非TRACK图片的FOV的特征参数列表
        /// </summary>        
        /// <param name="fov"></param>
        /// <param name="featList"></param>
        /// <returns></returns>
        public static bool GetFOVFeatureList(Field fov, ref List<string> featList)
        {
            if (fov == null || featList == null)
                return false;
            // 获取FOV第一个物体的特征参数
            if (fov.Objects == null || fov.Objects.Count == 0)
            {
                TryToLog(Msg, LogMessageType.Error, String.Format("No object available for FOV ({0}).", fov.Name));
                return false;
            }
            // 直接选择主物体
            Feature firstObject = null;
            // The primary object is the first non-null object whose Tags holds a non-null
            // "PrimaryObject" entry; untagged objects are skipped even if they come first.
            foreach (Feature feat in fov.Objects)
            {
                if (feat != null && feat.Tags != null && feat.Tags["PrimaryObject"] != null)
                {
                    firstObject = feat;
                    break;
                }
            }
            // This failure and the empty-measures one below return false without logging, unlike
            // the missing-object case above.
            if (firstObject == null)
            {
                return false;
            }
            string[] measures = DataManager.Instance.GetAllMeasures(firstObject);
            if (measures.Length <= 0)
            {
                return false;
            }
            featList.AddRange(measures);
            return true;
        }

        /// <summary>
        /// Returns quietly for a null messenger. It writes only Error and Debug messages and
        /// ignores any other type.
        /// </summary>
        public static void TryToLog(LogMessenger msg, LogMessageType type, string message)
        {
            if (msg == null)
                return;
            // Any exception from the messenger is discarded, so a logging failure never interrupts
            // the caller's feature lookup.
            try
            {
                switch (type)
                {
                    case LogMessageType.Error:
                        msg.Error(message, new object[0]);
                        break;
                    case LogMessageType.Debug:
                        msg.Debug(message, new object[0]);
                        break;
                }
            }
            catch
            {
            }
        }

        #endregion
    }

}
