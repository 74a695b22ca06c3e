/*
 * Creates annotation view models from a process-wide static map of creator delegates, keyed by a
 * region's exact runtime type and shared by every factory instance.
 */
using System;
using System.Collections.Generic;

using ValbeVio.MainGUI.Interfaces;
using ValbeVio.MainGUI.ViewModels.BioCT;
using ValbeVio.MainGUI.Model.BioCT;
using DravoNia.Recipe.Interface;
using DravoNia.Imaging.Interfaces;
using ValbeVio.MainGUI.ViewModels;


namespace ValbeVio.MainGUI.ViewModels
{
    public class AnnotationViewModelFactory
    {
        private static Dictionary<Type, CreateAnnotationViewModel> GLOBAL_MAP = new Dictionary<Type, CreateAnnotationViewModel>();

        Dictionary<Type, CreateAnnotationViewModel> viewModelMap;

        public AnnotationViewModelFactory()
        {
            viewModelMap = GLOBAL_MAP;
        }

        public IAnnotationViewModel CreateViewModel(IAnnotationRegion region)
        {
            // Throws KeyNotFoundException when the region's exact type was never registered; a
            // subclass of a registered type does not match.
            return viewModelMap[region.GetType()](region);
        }

        public static void RegisterType<AnnotationType>(CreateAnnotationViewModel creator)
            where AnnotationType : IAnnotationRegion
        {
            // Throws on a duplicate registration, because all instances share this one map.
            GLOBAL_MAP.Add(typeof(AnnotationType), creator);
        }
    }
}
