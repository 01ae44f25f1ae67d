/*
 * Base class for writing and reading Firebase Realtime Database data under a node named by
 * tableName. Each instance gets a fresh GUID as rowName, so the SetValue overloads write to
 * tableName/rowName/field, while the other setters take explicit child paths. Init is a static,
 * one-time dependency check guarded by two static flags. Writes start the async call without
 * awaiting it, and any exception thrown while starting a write is swallowed.
 */
using Firebase;
using Firebase.Database;
using System;
using System.Collections.Generic;
using Firebase.Unity.Editor;

namespace Core
{
    public class FirebaseBase
    {
        /// <summary>
        /// Root of the database; every path below starts with .Child(tableName).
        /// </summary>
        private DatabaseReference dbReference; //Root refernce

        protected string rowName = string.Empty;
        /// <summary>
        /// Stays empty unless a derived class assigns it, and every read and write is scoped under
        /// it.
        /// </summary>
        protected string tableName = string.Empty;

        static bool isInitialised = false;

        /// <summary>
        /// Keeps overlapping Init calls from starting a second dependency check while one is still
        /// running.
        /// </summary>
        static bool inProgress = false;

        /// <summary>
        /// A new GUID per instance means two instances never share a row under SetValue.
        /// </summary>
        protected FirebaseBase()
        {
            rowName = Guid.NewGuid().ToString(); //Generate Unique ID

            FirebaseEditorExtensions.SetEditorDatabaseUrl(FirebaseApp.DefaultInstance, "https://game-database.example/");

            dbReference = FirebaseDatabase.DefaultInstance.RootReference;
        }

        /// <summary>
        /// If the fix attempt still leaves dependencies unavailable, inProgress is cleared while
        /// isInitialised stays false, so a later call retries.
        /// </summary>
        public static void Init()
        {
            if (!isInitialised)//Starting the Init, get all the dependencies
            {
                if (!inProgress)
                {
                    inProgress = true;


                    FirebaseApp.SetLogLevel(LogLevel.Verbose);

                    if (FirebaseApp.CheckDependencies() != DependencyStatus.Available)
                    {
                        FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
                        {
                            if (FirebaseApp.CheckDependencies() == DependencyStatus.Available)
                            {
                                isInitialised = true;
                            }
                            inProgress = false;
                        });
                    }
                    else
                    {
                        isInitialised = true;
                        inProgress = false;
                    }
                }
            }
        }

        protected void GetTime()
        {
        }

        /// <summary>
        /// Writes straight to tableName/row, ignoring rowName.
        /// </summary>
        protected void SetRowValue(string row, string value)
        {
            try
            {
                dbReference.Child(tableName).Child(row).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetParentRowValue(string rowRoot, string rowParent, long value) //Lowest row
        {
            try
            {
                dbReference.Child(tableName).Child(rowRoot).Child(rowParent).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetChildOfParentRowValue(string rowRoot, string rowParent, string row, string value) //Lowest row
        {
            try
            {
                dbReference.Child(tableName).Child(rowRoot).Child(rowParent).Child(row).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetFieldValueOfChild(string rowRoot, string rowParent, string rowChild, string field, string value)
        {
            try
            {
                dbReference.Child(tableName).Child(rowRoot).Child(rowParent).Child(rowChild).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetFieldValueOfChild(string rowRoot, string rowParent, string rowChild, string field, long value)
        {
            try
            {
                dbReference.Child(tableName).Child(rowRoot).Child(rowParent).Child(rowChild).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// The overloads for string, long, bool, double, object and List&lt;object&gt; differ only
        /// in the value type passed to SetValueAsync.
        /// </summary>
        protected void SetValue(string field, string value) //1st Row
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetValue(string field, long value) //1st Row
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetValue(string field, bool value) //1st Row
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetValue(string field, double value) //1st Row
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetValue(string field, object value)//1st Row
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        protected void SetValue(string field, List<object> value)//1st Row
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child(field).SetValueAsync(value);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Queries the children of tableName whose field equals value and collects each non-null
        /// child value. The result is empty when nothing matches or when an error is caught.
        /// </summary>
        protected List<object> GetValue(string field, string value)
        {
            List<object> res = new List<object>();
            try
            {
                var taskValue = dbReference.Child(tableName).OrderByChild(field).EqualTo(value).GetValueAsync();
                // Busy-waits on the calling thread until the query task finishes.
                while (!taskValue.IsCompleted)
                {
                    if (taskValue.IsFaulted)
                    {
                        break;
                    }

                    if (taskValue.IsCanceled)
                    {
                        break;
                    }
                }

                // A faulted task also counts as completed; reading its Result then throws, and the
                // catch returns the list empty.
                if (taskValue.IsCompleted)
                {
                    foreach (DataSnapshot dataSnapshot in taskValue.Result.Children)
                    {

                        var rowValue = dataSnapshot.GetValue(false);
                        if (rowValue != null)
                        {
                            res.Add(rowValue);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return res;
        }

        /// <summary>
        /// Deletes the field under this instance's own row.
        /// </summary>
        protected void RemoveValue(string field)
        {
            try
            {
                dbReference.Child(tableName).Child(rowName).Child(field).RemoveValueAsync();
            }
            catch (Exception e)
            {
            }
        }
    }
}
