using System;
using System.Collections;
using DravoNia.Imaging.Readers;
using DravoNia.Modeling;
using DravoNia.Utility;

namespace DravoNia.Imaging.Codecs {
  /// <summary>
  /// Saves the supplied field or field-list.
  /// 
  /// The file format (TIFF, ICS or ND2) is chosen from the path's extension,
  /// so the various save windows can share a single saving routine.
  /// </summary>
  [Operator("95bad80c-b05f-489c-b4bf-66016783c9c6", Name="FOV Encoder")]
  public class MultiSaveOp : StatelessOperator {
    public MultiSaveOp() {
      AddInput("fov", typeof(Field), 0); // We'll save either a Field or a FieldList.
      AddInput("path", typeof(string), 1);
      AddInput("compress images", typeof(bool), 2); // Only used for tif, whether or not we compress our files.
      AddInput("compress masks", typeof(int), 3); // How much we compress masks.
      AddInput("legacy masks", typeof(bool), 4); // Only used for tif, whether or not we use legacy mask saving system.
      AddInput("include objects", typeof(bool), 5); // Whether or not we save objects.
      AddInput("progress viewer", typeof(IJobController), 6);
      AddOutput("file", typeof(ExternalFile), -1);
    } // constructor

    public override void Invoke(IDictionary operands, IModelManager manager) {
      string path=operands[inputs[1]] as string;
      // A missing or null operand falls back to false, or to 0 for the mask compression.
      bool compressImages=(bool?)operands[inputs[2]]??false;
      int compressMasks=(int?)operands[inputs[3]]??0;
      bool legacyMasks=(bool?)operands[inputs[4]]??false;
      bool includeObjects=(bool?)operands[inputs[5]]??false;
      IJobController jc=operands[inputs[6]] as IJobController;
      FieldList flist = operands[inputs[0]] as FieldList;
      Field field = operands[inputs[0]] as Field;
      // If the operand is neither a Field nor a FieldList, flist stays null and Encode fails.
      if (field != null) flist = Wrap(field); // If we're passed a Field instead of a FieldList, wrap it in a FieldList.
      Encode(flist, path, compressImages, compressMasks, legacyMasks, includeObjects, manager, jc);
      ExternalFile output = new ExternalFile();
      output.Uri=path;
      operands[outputs[0]]=output;
    } // Invoke

    
    private static FieldList Wrap(Field fov) { // Wraps a single field in a field list, carrying over its Uri tag.
      FieldList flist = new FieldList(fov);
      // Copying the Uri matters because ND2 saving needs the source file from the list's Uri tag.
      if (fov.Tags.Contains("Uri")) flist.Tags["Uri"]=fov.Tags["Uri"];
      return flist;
    }

    public static void Encode(Field fov, string path, bool compressImages, int compressMasks, bool legacyMasks, bool includeObjects, IModelManager manager, IJobController jc) {
      Encode(Wrap(fov), path, compressImages, compressMasks, legacyMasks, includeObjects, manager, jc); // Wrap our field in a field list and save that. 
    } // Encode

    
    public static void Encode(FieldList flist, string path, bool compressImages, int compressMasks, bool legacyMasks, bool includeObjects, IModelManager manager, IJobController jc) {
      if (string.IsNullOrEmpty(path)) throw new ArgumentException("No path specified.");
      // Frames still held for the target path are released first, so the file can be overwritten.
      if (manager!=null) FrameManager.Default.Release(path); // Release frames held for the path

      // The format comes from the last four characters; a path shorter than four characters
      // throws, and any extension other than .nd2 or .ics is saved as TIFF.
      string ext = path.ToLower().Substring(path.Length-4);
      if (ext==".nd2") {
        string sourceFile = flist.Tags["Uri"] as string;
        // ND2 output is written from an existing source file, so a list with no Uri cannot be
        // saved as ND2.
        if (sourceFile==null)
          throw new DravoNiaException("This type of ND2 saving is not supported");
        DraremexNd2.Write(flist, sourceFile, path, compressMasks, true, includeObjects, manager, jc);
        flist.Tags["Uri"]=path;
      } else {
        // Only the first field of the list is saved to ICS or TIFF.
        Field fov = flist.Fields[0];
        if (ext==".ics") {
          // An ICS save also writes the IDS file, so frames held for that file are released as
          // well.
          if (manager!=null) FrameManager.Default.Release(FileUtil.ChangeExtension(path, "ids"));
          using (IcsWriter writer = new IcsWriter(path))
            DraremexIcs.Write(fov, writer, includeObjects, manager, jc);
        } else {
          using (TiffWriter writer = new TiffWriter(path))
            DraremexTiff.Write(fov, writer, compressImages, compressMasks, legacyMasks, true, true, includeObjects, true, manager, jc);
        } // if
        // After saving, the Uri points at the new file, so later saves see this path.
        fov.Tags["Uri"]=path;
      } // if
    } // void Encode
  } // class MultiSaveOp
} // namespace
