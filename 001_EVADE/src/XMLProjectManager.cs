/*
 * Saves and loads Project objects as XML and imports legacy .dcf project files. An XML save
 * serializes to a string in memory before writing the whole file, and an XML load reads the file,
 * deserializes it and then relinks each threshold to its log channel. A .dcf file is a
 * binary-formatted string array that holds the video path, the log file path, the bookmark CSV
 * path and an optional scale factor. Each part is rebuilt in its own try block, failures are sent
 * through the messenger as error notifications, and a partial project is returned.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using EVADE.Messaging;
using EVADE.Plugins;
using EVADE.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace EVADE
{
    public class XMLProjectManager : IProjectManager
    {
        public IMessenger Messenger
        {
            get
            {
                return Ioc.Default.GetService<IMessenger>();
            }
        }

        public async Task SaveAsync(string fileName, Model.Project p)
        {
            // The derived channel, segment and data point types must be listed so XmlSerializer
            // can write and read the polymorphic Channels and Segments collections; a new subclass
            // has to be added here and in the other two lists.
            Type[] knownTypes = { typeof(Model.VideoChannel), typeof(Model.LogChannel), typeof(Model.VideoSegment), typeof(Model.LogSegment), typeof(Plugins.DataPoint) };

            XmlSerializer ser = new XmlSerializer(typeof(Model.Project), knownTypes);
            //write to memory and not to disk
            using (StringWriter textWriter = new StringWriter())
            {
                // Serializing before the file is opened means a serialization exception leaves an
                // existing file intact, since File.CreateText truncates it.
                ser.Serialize(textWriter, p);

                using (StreamWriter s = File.CreateText(fileName))
                {
                    await s.WriteAsync(textWriter.ToString());
                };
            }
        }

        public async Task<Model.Project> LoadAsync(string fileName)
        {
            // The check ignores case, so "A.DCF" goes to the legacy loader; every other extension
            // is read as XML.
            if (fileName.ToLower().EndsWith(".dcf")) //old version .dcf file
            {
               return await LoadOldProjectFile(fileName);
            }

            return await LoadCurrentProjectFile(fileName);
        }

        private async Task<Model.Project> LoadCurrentProjectFile(string fileName)
        {
            Type[] knownTypes = { typeof(Model.VideoChannel), typeof(Model.LogChannel), typeof(Model.VideoSegment), typeof(Model.LogSegment), typeof(Plugins.DataPoint) };

            XmlSerializer serializer = new XmlSerializer(typeof(Model.Project), knownTypes);
            string deserializeProjFile = null;

            using (StreamReader sr = File.OpenText(fileName))
            {
                deserializeProjFile = await sr.ReadToEndAsync();
            }

            Model.Project p = (Model.Project)serializer.Deserialize(new StringReader(deserializeProjFile));

            //this won't be set via the serializer, it must be done manually
            foreach (Model.LogChannel lc in p.Channels.OfType<Model.LogChannel>())
            {
                // Only thresholds in LogChannel options are linked, each to the channel whose
                // Options contain it.
                foreach (Model.Threshold t in lc.Options.Thresholds)
                {
                    t.Channel = lc;
                }
            }

            return p;
        }

        private async Task<Model.Project> LoadOldProjectFile(string fileName)
        {
            Model.Project p = new Model.Project();

            // This stays 1.0 when the array has no fifth element or that entry does not parse.
            double conversionFactor = 1.0;
            string[] serializedProject = null;
            try
            {
                using (FileStream sp = File.Open(fileName, FileMode.Open))
                {
                    BinaryFormatter bformatter = new BinaryFormatter();
                    // The binder resolves only string[], so a file holding any other type fails to
                    // deserialize and is reported instead of loaded.
                    bformatter.Binder = new StringArrayBinder();

                    // The cast throws if the root object is not a string array; that and any read
                    // error reach the catch, which returns the empty project.
                    serializedProject = (String[])bformatter.Deserialize(sp);

                    // Example: an entry "2.5" scales every Y value below by 2.5, while "abc" fails
                    // TryParse, which sets the factor to 0, so it is reset to 1.0.
                    if (serializedProject.Length > 4 && !double.TryParse(serializedProject[4], out conversionFactor))
                    {
                        conversionFactor = 1.0;
                    }
                }
            }
            catch (Exception e)
            {
                Messenger.Send(new NotificationMessage<string>("Unable to read the project file: " + e.Message, Messages.Error));
                return p;
            }

            // Declared outside the try so the catch can take back its segment.
            Model.VideoChannel v = new Model.VideoChannel();

            try
            {
                v.ChannelName = "Video";
                // The channel is added before its segment is filled, so after a failure the video
                // channel stays in the project with no segment.
                p.Channels.Add(v);

                Model.Segment vs = new Model.VideoSegment();
                vs.FileLocation = serializedProject[0];
                v.Segments.Add(vs);

                // Duration is set only when a handler of GetVideoLength invokes this callback with
                // the length.
                NotificationMessageWithCallback<String> m = new NotificationMessageWithCallback<String>(vs.FileLocation, Messages.GetVideoLength, (TimeSpan length) =>
                {
                    vs.Duration = length;
                });

                Messenger.Send(m);

            }
            catch (Exception e)
            {
                Messenger.Send(new NotificationMessage<string>("Unable to load the video file: " + e.Message, Messages.Error));

                if (v.Segments.Any())
                {
                    v.Segments.RemoveAt(0);
                }
            }

            Model.LogChannel lc = new Model.LogChannel();

            try
            {
                lc.ChannelName = "Data Points";

                Model.LogSegment ls = new Model.LogSegment();
                lc.Segments.Add(ls);

                // An array with fewer than two entries throws here, which the catch below reports.
                ls.FileLocation = serializedProject[1];
                // On a null result the segment is removed, but the channel is still added with no
                // segments.
                LogFileDetails lfd = Ioc.Default.GetService<LogFileImportViewModel>().ImportLegacyDataFile(ls.FileLocation);

                if (lfd != null)
                {
                    // Only Y is scaled: with a factor of 2.5, the point (10, 4) becomes (10, 10).
                    var scaledPoints = from s in lfd.Data
                                       select new DataPoint { X = s.X, Y = s.Y * conversionFactor };

                    ls.Data = new ObservableCollection<DataPoint>(scaledPoints);
                    ls.Duration = lfd.Duration;
                    lc.Units = lfd.Units;
                }
                else
                {
                    lc.Segments.RemoveAt(0);
                }

                // Reached only on success; after an exception the log channel is left out of the
                // project.
                p.Channels.Add(lc);
            }
            catch (Exception e)
            {
                Messenger.Send(new NotificationMessage<string>("Unable to load the log file: " + e.Message, Messages.Error));

                if (lc.Segments.Any())
                {
                    lc.Segments.RemoveAt(0);
                }
            }

            //now for the bookmarks
            try
            {
                using (StreamReader bookmarkReader = File.OpenText(serializedProject[3]))
                {
                    // The first line is skipped without being checked.
                    await bookmarkReader.ReadLineAsync(); //skip the first line (header)

                    while (!bookmarkReader.EndOfStream)
                    {
                        // Field 0 is ignored, field 1 is the name and field 2 a TimeSpan such as
                        // 00:01:30; a line with fewer than three fields throws and ends the whole
                        // bookmark import.
                        var line = (await bookmarkReader.ReadLineAsync()).Split(',');
                        Model.Bookmark b = new Model.Bookmark();

                        b.Name = line[1];
                        b.Time = TimeSpan.Parse(line[2]);

                        //if this is an older data file with data points, get the Y value for the data point if there is one
                        if (lc.Segments.Any())
                        {
                            // Needs an exact match between X and the bookmark time in seconds, so
                            // 00:01:30 matches X = 90; the already scaled Y then becomes the
                            // description.
                            var point = lc.Segments.OfType<Model.LogSegment>().First().Data.FirstOrDefault(q => q.X == b.Time.TotalSeconds);

                            if (point != null)
                            {
                                b.Description = point.Y.ToString();
                            }
                        }

                        p.Bookmarks.Add(b);
                    }

                }
            }
            catch (Exception e)
            {
                // Bookmarks parsed before the failure stay in the project.
                Messenger.Send(new NotificationMessage<string>("Unable to load the bookmarks: " + e.Message, Messages.Error));
            }

            return p;
        }

        /// <summary>
        /// Synchronous counterpart of SaveAsync, with the same known types and the same
        /// serialize-then-write order.
        /// </summary>
        public void Save(string fileName, Model.Project p)
        {
            Type[] knownTypes = { typeof(Model.VideoChannel), typeof(Model.LogChannel), typeof(Model.VideoSegment), typeof(Model.LogSegment), typeof(Plugins.DataPoint) };

            XmlSerializer ser = new XmlSerializer(typeof(Model.Project), knownTypes);
            //write to memory and not to disk
            using (StringWriter textWriter = new StringWriter())
            {
                ser.Serialize(textWriter, p);

                using (StreamWriter s = File.CreateText(fileName))
                {
                    s.Write(textWriter.ToString());
                };
            }
        }

        //old project files only hold a string array; refuse any other type
        private sealed class StringArrayBinder : SerializationBinder
        {
            /// <summary>
            /// assemblyName is ignored; only the full type name is compared, which for a string
            /// array is "System.String[]".
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(string[]).FullName)
                {
                    return typeof(string[]);
                }

                throw new SerializationException("Unexpected type in project file: " + typeName);
            }
        }
    }
}
