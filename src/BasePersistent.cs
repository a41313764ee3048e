/*
 * Holds business objects in a dictionary keyed by KEY, each wrapped in a PersitObject tied to a
 * numbered XML file, and locks that dictionary for every access. Read_CMIOB2Dict lists the folder,
 * loads each file and moves the file-number counter past the highest number found. It returns the
 * loaded objects without storing them, so the caller registers them with AddExist. AddNew takes
 * the next name from the counter, so calling it before Read_CMIOB2Dict can reuse numbers of files
 * already on disk.
 */
using System.Collections.Generic;
using Fendavel.MInfraIS2.Info;
using System.IO;
using System;
using System.Reflection;
using Fendavel.MSystemHlp;
using System.Text;

namespace MInfraIS2Mgmt.MIOBDatabase
{
  

    /// <summary>
    /// CMIOB must derive from CMIOB_BaseOb and have a public parameterless constructor; each KEY
    /// maps to at most one wrapper.
    /// </summary>
    public sealed class BasePersistent<CMIOB, KEY> where CMIOB : CMIOB_BaseOb, new()
    {
        public string _DirName;
        public string _FileName;
        /// <summary>
        /// Number for the next generated file name: it starts at 0, Read_CMIOB2Dict raises it to
        /// one past the highest number on disk, and GenerateFileName increments it after each use.
        /// </summary>
        private short m_FileNameIndex;
        public Dictionary<KEY, PersitObject<CMIOB>> _dict_CMIOB_Obj;
        /// <summary>
        /// When set, Read_CMIOB2Dict lists m_Custom_XML_Generation_Dir and reads with the XML
        /// loader, while new names still use _DirName.
        /// </summary>
        private bool m_UseCustomXML_Generation_Dir;
        private string m_Custom_XML_Generation_Dir;

        #region Konstruktor

        /// <summary>
        /// Path and Filename are combined by GenerateFileName into Path\Filename_n.xml; no file is
        /// read until Read_CMIOB2Dict runs.
        /// </summary>
        public BasePersistent(string Path, string Filename)
        {
            m_UseCustomXML_Generation_Dir = false;
            _DirName = Path;
            _FileName = Filename;
            _dict_CMIOB_Obj = new Dictionary<KEY, PersitObject<CMIOB>>();
        }

        #endregion

        /// <summary>
        /// Affects only Read_CMIOB2Dict, so it must be called before that read.
        /// </summary>
        public void Set_XML_DB_XML_GenerationDir(string XML_Generation_Dir)
        {
            m_UseCustomXML_Generation_Dir = true;
            m_Custom_XML_Generation_Dir = XML_Generation_Dir;
        }


        /// <summary>
        /// Returns default(CMIOB), which is null here, when the key is absent; a null key makes
        /// TryGetValue throw, which is logged and also yields the default.
        /// </summary>
        public CMIOB FindCMIOB(KEY KeyValue)
        {
            CMIOB ObjToFind = default(CMIOB);
            PersitObject<CMIOB> perObj = null;
            
            try
            {
                lock (_dict_CMIOB_Obj)
                {
                    if (_dict_CMIOB_Obj.TryGetValue(KeyValue, out perObj))
                        ObjToFind = perObj._CMIOB_Obj;
                }
                
                
            }
            catch (ArgumentNullException)
            {
                OutputHelper.WriteLine("BasePersistent - BasePersistent: Error finding CMIOB in Dictionary! " + Convert.ToString(perObj));
            }
            return ObjToFind;
        }

        /// <summary>
        /// Entries flagged DeletionPending get Delete and all others get Save; deleted entries stay
        /// in the dictionary, and the lock keeps this class's other methods from changing it during
        /// enumeration.
        /// </summary>
        public void SaveAllCMIOB_Obj()
        {
            lock (_dict_CMIOB_Obj)
            {
                foreach (KeyValuePair<KEY, PersitObject<CMIOB>> entry in _dict_CMIOB_Obj)
                {
                    var perObj = entry.Value;
                    if (perObj._CMIOB_Obj.DeletionPending)
                    {
                        perObj.Delete();
                    }
                    else
                    {
                        perObj.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false and writes nothing for an unknown key.
        /// </summary>
        public bool SaveCMIOB_Obj(KEY keyValue)
        {
            PersitObject<CMIOB> perObj = null;
            bool found = false;
            lock (_dict_CMIOB_Obj)
            {
                found = _dict_CMIOB_Obj.TryGetValue(keyValue, out perObj);
                if (found)
                {
                    perObj.Save();
                }

            }
            return found;
        }

        /// <summary>
        /// Init binds the wrapper to FName first, so later Save or Delete calls target the same
        /// file. Read_CMIOB2Dict calls this while already holding the lock, which works because
        /// Monitor locks are reentrant on one thread.
        /// </summary>
        public PersitObject<CMIOB> Load_CMIOB_BaseOb(string FName)
        {
            PersitObject<CMIOB> perObj = new PersitObject<CMIOB>();
            perObj.Init(FName);
            lock (_dict_CMIOB_Obj)
            {
                perObj._CMIOB_Obj = (CMIOB)perObj.ReadCMIOBfromFile(FName);
            }
            return perObj;
        }

        /// <summary>
        /// Stores a wrapper that already has its file, without assigning a new name; on a duplicate
        /// key the first entry is kept and the error is logged.
        /// </summary>
        public void AddExist(KEY k, PersitObject<CMIOB> perObj)
        {
            try
            {
                lock (_dict_CMIOB_Obj)
                {
                    _dict_CMIOB_Obj.Add(k, perObj);
                }
            }
            catch (ArgumentNullException)
            {
                OutputHelper.WriteLine("BasePersistent - AddExist: Error adding CMIOB to Dictionary! " + perObj.ToString());
            }
            catch (ArgumentException)
            {
                OutputHelper.WriteLine("BasePersistent - AddExist: Error adding CMIOB to Dictionary! [" + k.ToString() + "] " + perObj.ToString() + " Key already in Dictionary.");
            }
        }

        /// <summary>
        /// Name generation, Init and Add share one lock, so two threads cannot get the same number.
        /// The number is used up before Add, so a duplicate key still advances the counter.
        /// </summary>
        public void AddNew(KEY k, PersitObject<CMIOB> perObj)
        {
            try
            {
                lock (_dict_CMIOB_Obj)
                {
                    string FileName = GenerateFileName(perObj);
                    perObj.Init(FileName);
                    _dict_CMIOB_Obj.Add(k, perObj);
                }
            }
            catch (IndexOutOfRangeException exc)
            {
                OutputHelper.WriteLine("BasePersistent - AddNew: Error generating FileName. " + exc.ToString());
            }
            catch (ArgumentNullException)
            {
                OutputHelper.WriteLine("BasePersistent - AddNew: Error adding CMIOB to Dictionary! " + perObj.ToString());
            }
            catch (ArgumentException)
            {
                OutputHelper.WriteLine("BasePersistent - AddNew: Error adding CMIOB to Dictionary! [" + k.ToString() + "] " + perObj.ToString() + " Key already in Dictionary.");
            }
        }


        /// <summary>
        /// Keeps objects whose LastModifiedDateTime is later than now minus ts: with ts of 10
        /// minutes, one changed 5 minutes ago is returned, while one changed 15 minutes ago or
        /// exactly at the cutoff is not.
        /// </summary>
        public List<CMIOB> GetOldObjects(TimeSpan ts)
        {
            List<CMIOB> l = new List<CMIOB>();
            DateTime _LastValidTime = DateTime.Now.Subtract(ts);
            lock (_dict_CMIOB_Obj)
            {
                foreach (PersitObject<CMIOB> i in _dict_CMIOB_Obj.Values)
                {
                    if (i._CMIOB_Obj.LastModifiedDateTime.CompareTo(_LastValidTime) > 0)
                        l.Add(i._CMIOB_Obj);
                }
            }
            return l;
        }



        /// <summary>
        /// Copies the wrappers under the lock and builds the array after releasing it, so later
        /// adds or clears do not change the result, though the objects themselves are shared.
        /// </summary>
        public CMIOB[] GetActualObjects()
        {
            PersitObject<CMIOB>[] perPbj;
            lock (_dict_CMIOB_Obj)
            {
                perPbj = new PersitObject<CMIOB>[_dict_CMIOB_Obj.Count];
                _dict_CMIOB_Obj.Values.CopyTo(perPbj, 0);
            }

            List<CMIOB> objList = new List<CMIOB>();
            foreach (PersitObject<CMIOB> p in perPbj)
            {
                objList.Add(p._CMIOB_Obj);
            }
            return objList.ToArray();
        }

        /// <summary>
        /// Prefers a public property named member over a field; if neither exists the result is
        /// empty. Equals on the boxed value also compares types, so an int 5 does not match 5L, and
        /// null values never match.
        /// </summary>
        public CMIOB[] FindCMIOBnotKey <Classmember>(string member, Classmember serarchValue)
        {
            Type objType = typeof(CMIOB);
            List<CMIOB> objList = new List<CMIOB>();
            CMIOB[] objArr = GetActualObjects();
            FieldInfo fi = objType.GetField(member);
            PropertyInfo pi = objType.GetProperty(member);
            Object attribute = null;

            foreach (CMIOB obj in objArr)
            {
                if (pi != null)
                {
                    attribute = pi.GetValue(obj, null);
                }
                else if (fi != null)
                {
                    attribute = fi.GetValue(obj);
                }
                if (attribute != null)
                {
                    if (attribute.Equals(serarchValue))
                    {
                        objList.Add(obj);
                    }
                }
            }
            return objList.ToArray();
        }


        /// <summary>
        /// Each file loads inside its own try, so a bad file is logged and skipped. A bad file, or
        /// one whose object comes back null, is left out of the result but still counts toward the
        /// file number.
        /// </summary>
        public PersitObject<CMIOB>[] Read_CMIOB2Dict()
        {
            List<PersitObject<CMIOB>> objList = new List<PersitObject<CMIOB>>();
            try
            {
                string[] LoadFileList = null;
                if (m_UseCustomXML_Generation_Dir)
                {
                    LoadFileList = Directory.GetFiles(m_Custom_XML_Generation_Dir);
                }
                else
                {
                    LoadFileList = Directory.GetFiles(_DirName);
                }

                lock (_dict_CMIOB_Obj)
                {
                    short actNumber = -1;
                    foreach (string path in LoadFileList)
                    {
                        try
                        {
                            //Determine FileName Counter
                            actNumber = GetFileNameIndexFromFile(path);
                            // With Obj_0.xml, Obj_3.xml and Obj_7.xml this ends at 7, and the step
                            // after the loop makes the next name use 8; an empty folder leaves
                            // actNumber at -1 and the counter unchanged.
                            if (actNumber >= m_FileNameIndex)
                                m_FileNameIndex = actNumber;

                            PersitObject<CMIOB> perObj = null;
                            if (m_UseCustomXML_Generation_Dir)
                            {
                                perObj = Load_CMIOB_BaseOb_from_XML(path);
                            }
                            else
                            {
                                perObj = Load_CMIOB_BaseOb(path);
                            }
                            if (perObj._CMIOB_Obj != null)
                            {
                                perObj._CMIOB_Obj.DBInit();
                                objList.Add(perObj);
                            }
                        }
                        catch (Exception exc)
                        {
                            OutputHelper.WriteLine(String.Format("BasePersistent - Read_CMIOB_Info2Dict: Error loading CMIOB from File:({0}). {1}", path, exc.ToString()));
                        }
                    }
                    if (actNumber != -1)
                        m_FileNameIndex++;
                }//Lock
            }
            catch (Exception exc)
            {
                OutputHelper.WriteLine("BasePersistent - Read_CMIOB_Info2Dict: Error while read Files from DB ");
                OutputHelper.WriteLine("BasePersistent - Read_CMIOB_Info2Dict: " + exc.ToString());
            }

            return objList.ToArray();
        }


        /// <summary>
        /// With _FileName Obj and the counter at 8 this returns _DirName\Obj_8.xml and leaves 9;
        /// callers must hold the dictionary lock, as AddNew does.
        /// </summary>
        public string GenerateFileName(PersitObject<CMIOB> perObj)
        {
            StringBuilder sb = null;
            try
            {

                sb = new StringBuilder(_DirName);
                sb.Append(Path.DirectorySeparatorChar);
                sb.Append(_FileName);
                sb.Append("_");
                sb.Append(m_FileNameIndex.ToString());
                sb.Append(".xml");
                m_FileNameIndex++;
            }
            catch (Exception exc)
            {
                OutputHelper.WriteLine("BasePersistent - GenerateFileName: Error while generating Filename " + exc.ToString());
                throw exc;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses the text between the last underscore and the last .xml, so Obj_12.xml gives 12. A
        /// missing .xml, non-digits or a value above 32767 throw, and each case is logged and
        /// returns 0.
        /// </summary>
        public short GetFileNameIndexFromFile(string Filename)
        {
            short FilenameIndex = 0;
            
            try
            {
                int indexStart = Filename.LastIndexOf("_") + 1; 
                int indexStop = Filename.LastIndexOf(".xml");

                
                string indexStr = Filename.Substring(indexStart, indexStop - indexStart);

                FilenameIndex = Convert.ToInt16(indexStr);
            }
            catch (ArgumentOutOfRangeException )
            {
                //in case of error return 0
                OutputHelper.WriteLine("BasePersistent - GetFileNameIndexFromFile: Error while get Index of XMLFile. Using Number 0 instead! ");
            }
            catch (ArgumentNullException )
            {
                //in case of error return 0
                OutputHelper.WriteLine("BasePersistent - GetFileNameIndexFromFile: Error while get Index of XMLFile. String equals null! Using Number 0 instead! ");
            }
            catch (FormatException )
            {
                //in case of error return 0
                OutputHelper.WriteLine("BasePersistent - GetFileNameIndexFromFile: Error while get Index of XMLFile. Wrong Format! Using Number 0 instead! ");
            }
            catch (OverflowException )
            {
                //in case of error return 0
                OutputHelper.WriteLine("BasePersistent - GetFileNameIndexFromFile: Error while get Index of XMLFile. Value that is the result of consersion is greater than MaxValue! Using Number 0 instead! ");
            }
            return FilenameIndex;
        }
        
        /// <summary>
        /// Same as Load_CMIOB_BaseOb, but reads through ReadCMIOBfromXMLFile for the custom
        /// generation folder.
        /// </summary>
        public PersitObject<CMIOB> Load_CMIOB_BaseOb_from_XML(string FName)
        {
            PersitObject<CMIOB> perObj = new PersitObject<CMIOB>();
            perObj.Init(FName);
            lock (_dict_CMIOB_Obj)
            {
                perObj._CMIOB_Obj = (CMIOB)perObj.ReadCMIOBfromXMLFile(FName);
            }
            return perObj;
        }


        /// <summary>
        /// Empties only the dictionary; files and the file-number counter stay as they are.
        /// </summary>
        public void ClearAllCMIOB_Obj()
        {
            lock (_dict_CMIOB_Obj)
            {
                _dict_CMIOB_Obj.Clear();
            }
        }

        /// <summary>
        /// Calls are dropped unless the DEBUG_OUT symbol is defined where they are made.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG_OUT")]
        private void DebugOut(string str)
        {
            OutputHelper.WriteLine("BasePersistent - DebugOut:" + str);
        }
    }//clsss BasePersistent

}
