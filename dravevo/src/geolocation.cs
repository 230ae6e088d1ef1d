/*
 * Keeps a job's stored position up to date by polling on a background task. The constructor starts
 * the loop at once. The loop idles in one-second steps until Start supplies a job identifier, and
 * it ends after Stop clears the flag. Each cycle reads settings from a config file and takes
 * either the fixed position from those settings or a GeoCoordinateWatcher reading. It compares
 * that with the latitude, longitude and accuracy read back from the job properties, and writes all
 * three back only when the position changed or became more accurate.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace dravevo
{
    public class Geolocation
    {
        private string jobIdentifier;
        /// <summary>
        /// Seconds between cycles once a job is set; 30 gives Task.Delay(30000).
        /// </summary>
        private readonly int refreshTimeSec;
        private readonly MainData mainData;
        private DB db = null;
        /// <summary>
        /// Set true when the loop starts and cleared by Stop. The loop checks it once per cycle, so
        /// it exits only after the current delay ends.
        /// </summary>
        private bool startFlag = false;

        public Geolocation(int refreshTimeSec, MainData mainData)
        {
            this.refreshTimeSec = refreshTimeSec;
            this.mainData = mainData;

            db = new DB(mainData);

            Task.Run(() => StartProccess());
        }

        /// <summary>
        /// Only swaps the identifier; the running loop picks it up on its next cycle and writes to
        /// the new job's properties. Once the loop has ended, this starts nothing.
        /// </summary>
        public void Start(string newJobIdentifier)
        {
            this.jobIdentifier = newJobIdentifier;
        }

        public void Stop()
        {
            startFlag = false;
        }

        private async Task StartProccess()
        {
            // The watcher is started only in non-fixed cycles and stopped when fixed mode is
            // selected, so a change in the settings takes effect on the next cycle.
            GeoCoordinateWatcher watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            startFlag = true;
            while (startFlag)
            {
                if (!string.IsNullOrWhiteSpace(jobIdentifier))
                {
                    try
                    {
                        var dmsSettings = GetSettings();
                        // Starts from an unknown coordinate stamped with the current UTC time;
                        // fixed mode fills it from the settings.
                        GeoPosition<GeoCoordinate> position = new GeoPosition<GeoCoordinate>(new DateTimeOffset(DateTime.UtcNow), new GeoCoordinate());

                        if (dmsSettings.FixedPosition)
                        {
                            watcher.Stop();
                            position.Location.Latitude = dmsSettings.FixedPositionLatitude;
                            position.Location.Longitude = dmsSettings.FixedPositionLongitude;
                            position.Location.HorizontalAccuracy = dmsSettings.FixedPositionAccuracy;

                            // When nothing is stored yet, the stored values are NaN, which never
                            // equal a number, so the first fixed cycle always writes.
                            if (!position.Location.IsUnknown)
                            {
                                var previousPosition = GetPositionFromProperties(out List<JobProperties.PropertyType> positionProperties);
                                if (position.Location.Latitude != previousPosition.Location.Latitude ||
                                    position.Location.Longitude != previousPosition.Location.Longitude)
                                    WritePositionToJobProperties(position, positionProperties);
                            }
                        }
                        else
                        {
                            watcher.Start();
                            // Start does not wait for a fix, so early cycles can read an unknown
                            // position and skip writing.
                            position = watcher.Position;

                            if (!position.Location.IsUnknown)
                            {
                                var previousPosition = GetPositionFromProperties(out List<JobProperties.PropertyType> positionProperties);
                                // A new reading replaces the stored one only if none is stored or
                                // its horizontal accuracy value is smaller; for example, 15 m
                                // replaces 40 m but not the reverse.
                                if (previousPosition.Location.IsUnknown ||
                                    position.Location.HorizontalAccuracy < previousPosition.Location.HorizontalAccuracy)
                                    WritePositionToJobProperties(position, positionProperties);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors in a cycle are only traced, and the loop still waits the refresh
                        // time before trying again.
                        Debug.WriteLine(ex.Message);
                    }

                    await Task.Delay(refreshTimeSec * 1000);
                }
                else
                    await Task.Delay(1000);

            }
            // Reached after Stop; the watcher is released when the loop ends.
            watcher.Stop();
            watcher.Dispose();
        }

        /// <summary>
        /// Returns the deserialized settings, or a new default LDData if the file is missing,
        /// deserializes to null, or throws.
        /// </summary>
        private LDData GetSettings()
        {
            LDData data = new LDData();
            try
            {
                string filepath = Path.Combine(mainData.mainDirectoryPath, Globals.configFolder, Globals.dmsSettingsFileName);
                if (File.Exists(filepath))
                {
                    LDData dataRead = Serialization.DeserializeObject<LDData>(filepath);
                    if (dataRead != null)
                    {
                        return dataRead;
                    }
                }
                return data;
            }
            catch
            {
                return data;
            }
        }

        /// <summary>
        /// Builds latitude, longitude and accuracy properties with equal name and key. ToString
        /// follows the current culture, so commas are replaced to give a dot decimal separator; for
        /// example, 46,05 becomes 46.05. Each property takes the ID of a previously read property
        /// with the same key when one exists.
        /// </summary>
        private void WritePositionToJobProperties(GeoPosition<GeoCoordinate> position, List<JobProperties.PropertyType> positionProperties)
        {
            List<JobProperties.PropertyType> propertyList = new List<JobProperties.PropertyType>();

            JobProperties.PropertyType propertyType = new JobProperties.PropertyType();
            propertyType.PropertyName = SpecialBookmarks.POSITION_LATITUDE;
            propertyType.PropertyKey = SpecialBookmarks.POSITION_LATITUDE;
            propertyType.PropertyValue = position.Location.Latitude.ToString().Replace(",", ".");
            propertyList.Add(propertyType);
            int i = positionProperties.FindIndex(x => x.PropertyKey == SpecialBookmarks.POSITION_LATITUDE);
            if (i != -1)
                propertyType.ID = positionProperties[i].ID;

            propertyType = new JobProperties.PropertyType();
            propertyType.PropertyName = SpecialBookmarks.POSITION_LONGITUDE;
            propertyType.PropertyKey = SpecialBookmarks.POSITION_LONGITUDE;
            propertyType.PropertyValue = position.Location.Longitude.ToString().Replace(",", ".");
            propertyList.Add(propertyType);
            i = positionProperties.FindIndex(x => x.PropertyKey == SpecialBookmarks.POSITION_LONGITUDE);
            if (i != -1)
                propertyType.ID = positionProperties[i].ID;

            propertyType = new JobProperties.PropertyType();
            propertyType.PropertyName = SpecialBookmarks.POSITION_ACCURACY;
            propertyType.PropertyKey = SpecialBookmarks.POSITION_ACCURACY;
            // A NaN accuracy, as an unset coordinate has, is stored as 0.
            if (double.IsNaN(position.Location.HorizontalAccuracy))
                propertyType.PropertyValue = "0";
            else
                propertyType.PropertyValue = position.Location.HorizontalAccuracy.ToString().Replace(",", ".");
            propertyList.Add(propertyType);
            i = positionProperties.FindIndex(x => x.PropertyKey == SpecialBookmarks.POSITION_ACCURACY);
            if (i != -1)
                propertyType.ID = positionProperties[i].ID;

            JobProperties jobProperties = new JobProperties(jobIdentifier, mainData, mainData.myIp);
            jobProperties.WriteJobProperties(propertyList);
        }

        /// <summary>
        /// Reads the stored position back, returning an unknown coordinate and an empty list when
        /// the properties cannot be read. Matching is by PropertyName. Each matched property is
        /// added to positionProperties even if its value fails to parse, which leaves that
        /// coordinate field unset.
        /// </summary>
        private GeoPosition<GeoCoordinate> GetPositionFromProperties(out List<JobProperties.PropertyType> positionProperties)
        {
            GeoPosition<GeoCoordinate> geoPosition = new GeoPosition<GeoCoordinate>(
                                                        new DateTimeOffset(),
                                                        new GeoCoordinate());

            positionProperties = new List<JobProperties.PropertyType>();

            JobProperties jobProperties = new JobProperties(jobIdentifier, mainData,mainData.myIp);
            if (jobProperties.TryReadJobProperties(out List<JobProperties.PropertyType> propertyList))
            {
                bool a = false, b = false, c = false;

                foreach (var item in propertyList)
                {
                    if (item.PropertyName == SpecialBookmarks.POSITION_LATITUDE)
                    {
                        if (ConvertDouble.TryConvertToDouble(item.PropertyValue, out double val))
                        {
                            geoPosition.Location.Latitude = val;
                            a = true;
                        }

                        positionProperties.Add(item);
                    }
                    else if (item.PropertyName == SpecialBookmarks.POSITION_LONGITUDE)
                    {
                        if (ConvertDouble.TryConvertToDouble(item.PropertyValue, out double val))
                        {
                            geoPosition.Location.Longitude = val;
                            b = true;
                        }

                        positionProperties.Add(item);
                    }
                    else if (item.PropertyName == SpecialBookmarks.POSITION_ACCURACY)
                    {
                        if (ConvertDouble.TryConvertToDouble(item.PropertyValue, out double val))
                        {
                            geoPosition.Location.HorizontalAccuracy = val;
                            c = true;
                        }
                        positionProperties.Add(item);
                    }
                    // Stops scanning once all three values have parsed.
                    if (a && b && c)
                        break;
                }
            }

            return geoPosition;
        }

    }
}
