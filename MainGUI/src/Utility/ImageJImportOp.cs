using System.Collections;
using System.Collections.Generic;
using System.IO;
using DravoNia.Imaging;
using DravoNia.Imaging.Codecs;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace ValbeVio.MainGUI.Utility
{
    /// <summary>
    /// Load any file that can be handled by ImageJ + Bio-Formats.
    /// </summary>
    [Operator(
       "211952FC-3305-4655-8B85-A09BCA313F77",
       Name = "ImageJ BIO-FORMATS Importer Op",
       Tags = "Exts=img,j2k,jp2,zvi,lif,mvd2,liff,dv,r3d,ims,fits,fts,oib,oif,ipl,czi,lei,vsi,seq,ipw,sld"
       )]
    public class ImageJImportOp : StatelessOperator
    {
        public ImageJImportOp()
        {
            AddInput("input file", typeof(ExternalFile), 0);
            AddInput("on demand image frames", typeof(bool), 1);
            AddInput("progress viewer", typeof(IJobController), 2);

            AddOutput("fovs", typeof(FieldList), -1);
        }

        public override void Invoke(IDictionary operands, IModelManager manager)
        {
            // A missing on-demand flag defaults to true. A progress operand that is not an
            // IJobController is passed as null.
            operands[outputs[0]] = Load(
                FileUtil.UrlToPath(((ExternalFile)operands[inputs[0]]).Uri),
                manager,
                (bool?)operands[inputs[1]] ?? true, // delayLoading
                operands[inputs[2]] as IJobController
            );
        }

        /// <summary>
        /// Loads image with ImageJ Bio-Formats.
        /// </summary>
        public static FieldList Load(string path, IModelManager manager, bool delayLoading, IJobController jc)
        {
            ImageJExecutor ex = ImageJExecutor.Instance;

            // loci_tools.jar must sit in the plugins folder beside the ImageJ executable named by
            // Settings.ImageJLocation. Without it the load aborts before ImageJ is run.
            string imagejFolder = Path.GetDirectoryName(Settings.ImageJLocation);
            string pluginsFolder = Path.Combine(imagejFolder, "plugins");
            string lociToolsPath = Path.Combine(pluginsFolder, "loci_tools.jar");

            if (!File.Exists(lociToolsPath))
            {
                // The message says FIJI only when the path contains lowercase "fiji".
                throw new AbortException(
                    StringUtil.With(
                        "Please download the LOCI Bio-Formats plugin (loci_tools.jar) for {}.\n\nE.g. http://loci.wisc.edu/bio-formats/downloads",
                        Settings.ImageJLocation.Contains(@"fiji") ? @"FIJI" : @"ImageJ"
                    )
                );
            }

            // Load image via Fiji Bio-Formats -- macroRecOutput contains paths
            // to temporary tif files.
            string macroRecOutput = ex.RunAndBlock(
                "Bio-Formats Windowless Importer",
                StringUtil.With("open=[{}]", path.Replace("\\", "\\\\")), // use \\ on Windows
                null,
                null
            );

            // The ROI subsets returned with the images are discarded; only the field list goes
            // back.
            Subset[] rois;
            FieldList imgs = MultiLoadOp.Load(
                macroRecOutput,
                manager,
                delayLoading, // change to false if you have enough RAM to hold all images
                false, // do not create initial pyramid for each image, can avoid Java heap out of memory error
                false, // do not obtain info
                out rois,
                jc
            );

            return imgs;
        }
    }
}
