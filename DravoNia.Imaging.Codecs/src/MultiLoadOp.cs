/*
 * Opens an image file and turns it into a list of fields of view, plus optional subsets. Invoke
 * pulls the file and flag inputs from the operand dictionary and calls Load. Load picks a field
 * loader by the reader's concrete type: TIFF readers, ICS readers and any other reader give one
 * field, while a TalridorReader gives one field per field of view in the file.
 */
using System;
using System.Collections;
using DravoNia.Utility;
using DravoNia.Modeling;
using DravoNia.Imaging;
using DravoNia.Imaging.Readers;


namespace DravoNia.Imaging.Codecs
{
  /// <summary>
  /// The Tags value carries the file extensions associated with this loader.
  /// </summary>
  [OperatorAttribute ("36a1d7f5-e866-449d-afcd-1ac930751e04",
    Name = "Multiple Format Field Loader",
    Tags = "Exts=raw,rle,bmp,dib,tif,tiff,tf8,btf,stk,lsm,"
      + "gif,jpg,jpeg,jpe,jif,jfif,png,ome,omez,nd2,"
      + "ics,pic,avi"
  )]
  public class MultiLoadOp : StatelessOperator {

    public MultiLoadOp ()
    {
      AddInput ("input file", typeof (ExternalFile), 0);
      AddInput ("incremental", typeof (bool), 1);
      AddInput ("on demand image frames", typeof(bool), 2);
      AddInput ("include objects", typeof (bool), 3);
      AddInput ("include subsets", typeof (bool), 4);
      AddInput ("progress viewer", typeof(IJobController), 5);


      AddOutput ("fovs", typeof (FieldList), -1);
      AddOutput ("subsets", typeof (Subset[]), 6);
    }

    public override void Invoke (IDictionary operands, IModelManager manager)
    {
      Subset[] subsets;

      // The three flag inputs default to true when left unset. The progress viewer is optional and
      // is passed as null when absent.
      operands [outputs [0]] = Load (
          FileUtil.UrlToPath (((ExternalFile)operands [inputs [0]]).Uri),
        manager, 
        (bool)(operands [inputs[2]] ?? true),
        (bool)(operands [inputs[3]] ?? true),
        (bool)(operands [inputs[4]] ?? true),
        out subsets,
        operands [inputs [5]] as IJobController
      );

      // The subsets output is left untouched when the loader produced none.
      if (subsets != null)
        operands [outputs [1]] = subsets;
    }

    /// <summary>
    /// Returns null when no reader or reader info is available. Otherwise it returns one field per
    /// file, or one per file field of view for the Talridor reader path.
    /// </summary>
    public static FieldList Load (
      string path, 
      IModelManager manager, 
      bool delayLoading,
      bool includeObjects,
      bool includeSubsets,
      out Subset[] subsets,
      IJobController jc = null
    )
    {
      
      subsets = null;
      // The reader is disposed when Load returns, after all field loaders have run against it.
      using (var reader = ImagingUtility.Load (path))
      {
        var fovList = new FieldList ();

        if (reader == null || reader.Info == null)
          return null;

        ImageReaderFieldLoader itLoad = null;
        var tiff = reader as TiffReader;
        var ics = reader as IcsReader;
        var nd2 = reader as TalridorReader;

        if (tiff != null)
        {
          itLoad = new DraremexTiff.FieldLoader (tiff, manager, jc, 
            delayLoading, includeObjects, includeSubsets).Load (null);
            fovList.Fields.Add (itLoad.Fov);
            subsets = itLoad.Subsets;
        }
        else if (ics != null)
        {
          itLoad = new DraremexIcs.FieldLoader (ics, manager, jc, 
            delayLoading, includeObjects, includeSubsets).Load (null);
            fovList.Fields.Add (itLoad.Fov);
            subsets = itLoad.Subsets;
        }
        else if (nd2 != null)
        {
          for (int i1=0; i1<nd2.FileFovCount; i1++)
          {
              // The reader's current field index is set before each loader is built, so each pass
              // loads a different field. This path leaves subsets null.
              nd2.FileFovIndex = i1;
            itLoad = new DraremexNd2.FieldLoader (nd2, manager, jc, delayLoading,
              includeObjects).Load (null);
            fovList.Fields.Add (itLoad.Fov);
          }
        }
        else
        {
          itLoad = new ImageReaderFieldLoader (reader, manager, jc, 
            delayLoading, includeObjects, includeSubsets).Load (null);
          fovList.Fields.Add (itLoad.Fov);
          subsets = itLoad.Subsets;
        }

        // LoadInfo holds the last loader run, which is null when a Talridor file reports no fields
        // of view.
        fovList.LoadInfo = itLoad;

        return fovList;
      }
    }

    static LogMessenger Msg = new LogMessenger ("MultiLoadOp");
  }
}
