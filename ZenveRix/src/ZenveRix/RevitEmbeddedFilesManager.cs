/*
 * Keeps a file's bytes and metadata inside a Revit element through one extensible-storage schema,
 * and can write the bytes back to disk. Each public accessor first calls Initialize if the cached
 * schema is still null, then gets the element's entity for that schema. The private Set and Get
 * helpers do the field work, and the public Set and Get methods only pass in the field name.
 * LoadFile attaches an entity if the element has none and fills all five fields from a disk file;
 * SaveFile does the reverse. Failures come back as false, an empty string, zero or an empty list
 * rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using Autodesk.Revit.DB.ExtensibleStorage;

namespace ZenveRix
{
    public class RevitEmbeddedFilesManager
    {
        /// <summary>
        /// Every Set and Get looks fields up by these exact strings, so they must match the names
        /// registered in Initialize.
        /// </summary>
        private static String                                   s_SourceFileFieldName =                 "SourceFile";
        private static String                                   s_CreationDateTimeFieldName =           "CreationDateTime";
        private static String                                   s_ModeificationDateTimeFieldName =      "ModificationDateTime";
        private static String                                   s_FileDataFieldName =                   "FileData";
        private static String                                   s_FileSizeFieldName =                   "FileSize";
        /// <summary>
        /// Initialize uses this GUID in Schema.Lookup to find an already registered schema, so data
        /// stored under it is found only while the GUID stays the same.
        /// </summary>
        private static Guid                                     s_EmbeddedFileEntitySchemaGUID = new Guid("AE2EDFAE-E552-40BF-8419-F0947F6F6763");
        /// <summary>
        /// Cached schema, shared by all methods; it stays null until Initialize runs.
        /// </summary>
        private static Autodesk.Revit.DB.ExtensibleStorage.Schema    s_EmbeddedFileEntitySchema = null;



        //--------------------------------------
        private static bool SetStringField(Element element, String fieldName, String fieldValue)
        {
            // Writes one string field to an entity the element already has. It returns false for a
            // null element, an empty name or value, an element without an entity of this schema,
            // or any exception from the Revit calls.
            Entity entity = null;

            if (element == null)
            {
                return false;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            if (String.IsNullOrEmpty(fieldName))
            {
                return false;
            }

            // An empty value is refused, so a field keeps its earlier stored value instead of
            // being cleared.
            if (String.IsNullOrEmpty(fieldValue))
            {
                return false;
            }

            try
            {
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                // This helper never creates the entity, so on a fresh element it returns false
                // until LoadFile has attached one.
                if (entity.IsValid() == false)
                {
                    return false;
                }

                entity.Set<String>(fieldName, fieldValue);

                // Changes made to the entity reach the element only when the entity is stored back
                // here.
                element.SetEntity(entity);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //--------------------------------------
        private static bool SetIntegerField(Element element, String fieldName, int fieldValue)
        {
            // Works like SetStringField but does not check the name or value; an empty or
            // unregistered field name fails inside Set and ends in the catch, returning false.
            Entity entity = null;

            if (element == null)
            {
                return false;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            try
            {
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid() == false)
                {
                    return false;
                }

                entity.Set<int>(fieldName, fieldValue);

                element.SetEntity(entity);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //--------------------------------------
        private static String GetStringField(Element element, String fieldName)
        {
            // Returns String.Empty for a null element, an element without an entity, or a failed
            // read, so a caller cannot tell these cases from a stored empty string.
            String fieldValue = null;

            Entity entity = null;

            fieldValue = String.Empty;

            if (element == null)
            {
                return fieldValue;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            try
            {
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid())
                {
                    fieldValue = entity.Get<String>(fieldName);
                }
            }
            catch (Exception ex)
            {
            }

            return fieldValue;
        }

        //--------------------------------------
        private static int GetIntegerField(Element element, String fieldName)
        {
            // Returns 0 both for a stored zero and for any missing entity or failed read.
            Entity entity = null;

            int fieldValue = 0;

            if (element == null)
            {
                return 0;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            try
            {
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid())
                {
                    fieldValue = entity.Get<int>(fieldName);
                }
            }
            catch (Exception ex)
            {
            }

            return fieldValue;
        }



        //--------------------------------------
        public static void Initialize()
        {
            // Looks the schema up first, so repeated calls reuse an already registered schema and
            // only the first build happens below.
            s_EmbeddedFileEntitySchema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(s_EmbeddedFileEntitySchemaGUID);

            if (s_EmbeddedFileEntitySchema == null)
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(s_EmbeddedFileEntitySchemaGUID);

                // Public read and write access lets code outside this vendor read and change the
                // stored fields.
                schemaBuilder.SetReadAccessLevel( AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel( AccessLevel.Public);

                schemaBuilder.SetVendorId( "ALVIRIA");
                schemaBuilder.SetSchemaName( "AlviriaEmbeddedFiles");

                schemaBuilder.AddSimpleField(s_SourceFileFieldName, typeof(String));
                schemaBuilder.AddSimpleField(s_CreationDateTimeFieldName, typeof(String));
                schemaBuilder.AddSimpleField(s_ModeificationDateTimeFieldName, typeof(String));

                // The bytes go in an array field, and FileSize is kept as a separate int that
                // LoadFile sets to the byte count.
                schemaBuilder.AddArrayField(s_FileDataFieldName, typeof(Byte));
                schemaBuilder.AddSimpleField(s_FileSizeFieldName, typeof(int));




                // Finish registers the schema, so later Lookup calls with the same GUID return it.
                s_EmbeddedFileEntitySchema = schemaBuilder.Finish();
            }
        }

        //--------------------------------------
        public static Guid SchemaGUID
        {
            get { return s_EmbeddedFileEntitySchemaGUID; }
        }

        //--------------------------------------
        public static Autodesk.Revit.DB.ExtensibleStorage.Schema Schema
        {
            // Returns null until Initialize has run, either directly or through any accessor.
            get { return s_EmbeddedFileEntitySchema; }
        }

        //--------------------------------------
        //---------- Write fields ---------------
        //--------------------------------------

        //--------------------------------------
        public static bool SetSourceFile(Element element, String filePath)
        {
            return SetStringField(element, s_SourceFileFieldName, filePath);
        }


        //--------------------------------------
        public static bool SetCreationDateTime(Element element, String dateTime)
        {
            return SetStringField(element, s_CreationDateTimeFieldName, dateTime);
        }

        //--------------------------------------
        public static bool SetModeficationDateTime(Element element, String dateTime)
        {
            return SetStringField(element, s_ModeificationDateTimeFieldName, dateTime);
        }

        //--------------------------------------
        public static bool SetFileData(Element element, Byte[] data)
        {
            // Copies the array into a list so that the IList overload does the actual write.
            return SetFileData(element, new List<Byte>(data));
        }

        //--------------------------------------
        public static bool SetFileData(Element element, IList<Byte> data)
        {
            Entity entity = null;

            if (element == null)
            {
                return false;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            // Empty data is refused, so a zero-byte input leaves the stored FileData as it was.
            if ((data == null) || (data.Count <= 0))
            {
                return false;
            }

            try
            {
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid() == false)
                {
                    return false;
                }

                // The whole stored array is replaced by this list.
                entity.Set<IList<Byte>>(s_FileDataFieldName, data);

                element.SetEntity(entity);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //--------------------------------------
        public static bool SetFileSize(Element element, int fileSize)
        {
            return SetIntegerField(element, s_FileSizeFieldName, fileSize);
        }


        //--------------------------------------
        //---------- Read fields ----------------
        //--------------------------------------

        //--------------------------------------
        public static String GetSourceFile(Element element)
        {
            return GetStringField(element, s_SourceFileFieldName);
        }


        //--------------------------------------
        public static String GetCreationDateTime(Element element)
        {
            return GetStringField(element, s_CreationDateTimeFieldName);
        }

        //--------------------------------------
        public static String GetModeficationDateTime(Element element)
        {
            return GetStringField(element, s_ModeificationDateTimeFieldName);
        }

        //--------------------------------------
        public static List<Byte> GetFileData(Element element)
        {
            List<Byte> fileData = new List<Byte>();

            Entity entity = null;

            if (element == null)
            {
                return fileData;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            try
            {
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid())
                {
                    // The result is cast to List<Byte>; if either the read or the cast throws, the
                    // empty list created at the top is returned.
                    fileData = (List<Byte>)entity.Get<IList<Byte>>(s_FileDataFieldName);
                }
            }
            catch (Exception ex)
            {
            }

            return fileData;
        }

        //--------------------------------------
        public static int GetFileSize(Element element)
        {
            return GetIntegerField(element, s_FileSizeFieldName);
        }


        //--------------------------------------
        //---------- Embedded file operations ---
        //--------------------------------------

        //--------------------------------------
        public static bool HasEmbeddedFile(Element element)
        {
            // True as soon as the element has an entity of this schema, even if FileData was never
            // filled.
            Entity entity = null;

            if (element == null)
            {
                return false;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            try
            {
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        //--------------------------------------
        public static bool LoadFile(Element element, String filePath)
        {
            // Reads a disk file and stores its path, UTC creation and modification times, bytes
            // and size on the element, creating the entity first when needed.
            Entity entity = null;

            Byte[] bFile = null; FileInfo fileInfo = null;

            String sCreationDate = null, sModificationDate = null;

            if (element == null)
            {
                return false;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            // File.Exists is false for a missing file and also for a null or empty path, so those
            // cases return false before anything is read.
            if (File.Exists(filePath) == false)
            {
                return false;
            }

            try
            {
                bFile = File.ReadAllBytes(filePath);

                if (bFile == null)
                {
                    return false;
                }

                fileInfo = new FileInfo(filePath);


                // An element without an entity gets a new empty one here, because the field
                // setters below only update an existing entity.
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid() == false)
                {
                    entity = new Entity(s_EmbeddedFileEntitySchema);

                    element.SetEntity(entity);
                }


                // Each setter fetches the entity again and stores it back, so the writes build on
                // one another. Their results are ignored, so LoadFile can return true even when
                // one of them fails. For example, with a 0-byte file SetFileData returns false,
                // but FileSize is still set to 0.
                SetStringField(element, s_SourceFileFieldName, filePath);

                // The local file time is converted to UTC and formatted with the "r" pattern (RFC
                // 1123) before it is stored as a string; the modification time below uses the same
                // steps.
                sCreationDate = TimeZoneInfo.ConvertTimeToUtc(fileInfo.CreationTime).ToString("r", System.Globalization.CultureInfo.CreateSpecificCulture("ru-RU"));
                SetStringField(element, s_CreationDateTimeFieldName, sCreationDate);

                sModificationDate = TimeZoneInfo.ConvertTimeToUtc(fileInfo.LastWriteTime).ToString("r", System.Globalization.CultureInfo.CreateSpecificCulture("ru-RU"));
                SetStringField(element, s_ModeificationDateTimeFieldName, sModificationDate);


                SetFileData(element, bFile);

                // The size comes from the bytes actually read; a 2048-byte file gives FileSize
                // 2048, the same as the FileData count.
                int fileSize = bFile.Length;

                SetIntegerField(element, s_FileSizeFieldName, fileSize);

                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //--------------------------------------
        public static bool SaveFile(Element element, String filePath)
        {
            Entity entity = null;

            if (element == null)
            {
                return false;
            }

            if (s_EmbeddedFileEntitySchema == null)
            {
                Initialize();
            }

            try
            {
                // An element with no entity returns false here, before anything on disk is
                // touched.
                entity = element.GetEntity(s_EmbeddedFileEntitySchema);

                if (entity.IsValid() == false)
                {
                    return false;
                }

                // GetFileData yields an empty list when nothing can be read, and WriteAllBytes
                // then writes a zero-length file and returns true.
                List<Byte> data = GetFileData(element);

                // WriteAllBytes creates or overwrites filePath; I/O errors such as a bad path or a
                // missing directory end in the catch, which returns false.
                File.WriteAllBytes(filePath, data.ToArray());


                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
