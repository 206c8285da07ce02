/*
 * Snapshots a raw image's size, exposure tags, IMU attitude, GPS position and time, timestamps,
 * temperatures, lens, firmware and XMP into one value. Every read but one goes through RunSafe,
 * which logs any exception and substitutes a fallback, so one unreadable tag never stops
 * construction. A second constructor copies a snapshot while replacing size, orientation and
 * serial number. Helpers parse the capture number, map the orientation code and turn GPS parts
 * into a UTC DateTime.
 */
using System;
using System.Globalization;
using P1.ImageSdk;
using EngineUtils;

namespace ImageEngine.Contract
{
    public struct ImageMetadata
    {
        public readonly int Width;
        public readonly int Height;
        public readonly int Iso;
        public readonly double Aperture;
        public readonly double ShutterSpeed;
        public readonly double ExposureBias;
        public readonly string Model;
        /// <summary>
        /// The fields from here on that lack readonly, along with CameraName, can be changed after
        /// construction; the readonly ones are fixed by the constructors.
        /// </summary>
        public ulong CaptureNumber;
        public string DateTimeOriginal;
        public double Latitude;
        public double Longitude;
        public double Altitude;
        public double Roll;
        public double Pitch;
        public double Yaw;
        public YawReference YawRef;
        public uint GpsEventId;
        public DateTime GpsTimeStampUTC;
        public readonly string CameraSerialNo;
        public readonly double FocalLength;
        public readonly RawRotationAngle Orientation;
        public readonly uint BlackTimeStamp;
        public readonly uint CaptureTimeStamp;
        public readonly double ImageFrameTemperature;
        public readonly double BlackFrameTemperature;
        public readonly double ImageFrameTempStart;
        public readonly double ShutterTemperature;
        public readonly double PixelSizeUm;
        public readonly string Lens;
        public readonly string Firmware;
        public readonly string Xmp;
        public string CameraName;

        /// <summary>
        /// Reads each field from the image; a failing read logs the field name and leaves that
        /// field at its fallback, usually the type's default.
        /// </summary>
        public ImageMetadata(RawImage image)
        {
            Width = image.Width;
            Height = image.Height;

            {
                var gpsEventId = RunSafe(image.GetGpsEventId, nameof(GpsEventId), default(int?));
                GpsEventId = (uint)(gpsEventId ?? 0);
            }


            // A failed IMU or GPS fetch gives null, and the else branch zeroes that whole group;
            // otherwise each property is read on its own, so one bad property does not lose the
            // others.
            var imu = RunSafe(image.GetImuData, nameof(image.GetImuData), default(ImuData));
            if (imu != null)
            {
                Roll = RunSafe(() => imu.Roll.DecimalValue, nameof(imu.Roll), default(double));
                Pitch = RunSafe(() => imu.Pitch.DecimalValue, nameof(imu.Pitch), default(double));
                Yaw = RunSafe(() => imu.Yaw.DecimalValue, nameof(imu.Yaw), default(double));
                YawRef = RunSafe(() => imu.YawRef, nameof(imu.YawRef), default(YawReference));
            }
            else
            {
                Roll = Pitch = Yaw = 0;
                YawRef = default(YawReference);
            }

            var gps = RunSafe(image.GetGpsData, nameof(image.GetGpsData), default(GpsData));
            if (gps != null)
            {
                Latitude = RunSafe(() => gps.LatitudeAsDecimal, nameof(Latitude), default(double));
                Longitude = RunSafe(() => gps.LongitudeAsDecimal, nameof(Longitude), default(double));
                Altitude = RunSafe(() => gps.AltitudeMeters.DecimalValue, nameof(Altitude), default(double));
                // Out-of-range GPS parts make the conversion throw; the fallback default(DateTime)
                // equals DateTime.MinValue, the same value the no-GPS branch sets.
                GpsTimeStampUTC = RunSafe(() => GpsDateTimeUTC(gps.GpsDateTimeStamp), nameof(GpsTimeStampUTC), default(DateTime));
            }
            else
            {
                Latitude = Longitude = Altitude = 0;
                GpsTimeStampUTC = DateTime.MinValue;
            }

            Iso = RunSafe(() => image.GetTag(TagId.IsoSpeedRatings).IntValue, nameof(Iso), default(int));
            Aperture = RunSafe(() => image.GetTag(TagId.ApertureValue).DoubleValue, nameof(Aperture), default(double));
            ShutterSpeed = RunSafe(() => image.GetTag(TagId.ShutterSpeedValue).DoubleValue, nameof(ShutterSpeed), default(double));
            ExposureBias = RunSafe(() => image.GetTag(TagId.ExposureBias).DoubleValue, nameof(ExposureBias), default(double));
            Model = RunSafe(() => image.GetTag(TagId.Model).StringValue, nameof(Model), default(string));
            CaptureNumber = RunSafe(() => TryParseHexUniqueId(image.GetTag(TagId.ImageUniqueId).StringValue), nameof(CaptureNumber), default(ulong));
            DateTimeOriginal = RunSafe(() => image.GetTag(new TagId(TagType.Exif, 36867, default(ImageTagCategory))).StringValue, nameof(DateTimeOriginal), default(string));
            CameraSerialNo = RunSafe(() => image.GetTag(TagId.SerialNumber).StringValue, fallback: default(string));
            FocalLength = RunSafe(() => image.GetTag(TagId.FocalLength).DoubleValue, fallback: default(double));
            // An orientation code outside 0 to 3 throws in GetRawRotationAngle, so Orientation
            // falls back to Zero.
            Orientation = RunSafe(() => GetRawRotationAngle(image.GetTag(TagId.Orientation).UIntValue), fallback: default(RawRotationAngle));
            BlackTimeStamp = RunSafe(() => image.GetTag(new TagId(TagType.RawCapture, 530, default(ImageTagCategory))).UIntValue, nameof(BlackTimeStamp), default(uint));
            CaptureTimeStamp = RunSafe(() => image.GetTag(new TagId(TagType.RawCapture, 274, default(ImageTagCategory))).UIntValue, nameof(CaptureTimeStamp), default(uint));
            ImageFrameTemperature = RunSafe(() => image.GetTag(new TagId(TagType.RawCapture, (int)RawCaptureTag.kRawCapTagImageFrameTemperature, default(ImageTagCategory))).DoubleValue, nameof(ImageFrameTemperature), default(double));
            BlackFrameTemperature = RunSafe(() => image.GetTag(new TagId(TagType.RawCapture, (int)RawCaptureTag.kRawCapTagBlackFrameTemperature, default(ImageTagCategory))).DoubleValue, nameof(BlackFrameTemperature), default(double));
            ImageFrameTempStart = RunSafe(() => image.GetTag(new TagId(TagType.RawCapture, (int)RawCaptureTag.kRawCapTagImageFrameTempStart, default(ImageTagCategory))).DoubleValue, nameof(ImageFrameTempStart), default(double));
            // Read through GetTag instead: a missing tag gives null and so 0 without any log,
            // while an exception is logged and also ends as 0.
            ShutterTemperature = GetTag(image, new TagId(TagType.RawCapture, (int)RawCaptureTag.kRawCapTagLensShutterTemperature, default(ImageTagCategory)), nameof(ShutterTemperature))?.DoubleValue ?? 0;
            // The tag bytes are read as one float from offset 0 in machine byte order; a missing
            // tag or fewer than 4 bytes falls back to 4.6, not 0.
            PixelSizeUm = RunSafe(() => BitConverter.ToSingle(image.GetTag(new TagId(TagType.RawCapture, 559, default(ImageTagCategory))).Data, 0), nameof(PixelSizeUm), 4.6);
            Lens = RunSafe(() => image.GetTag(TagId.LensName).StringValue, nameof(Lens), default(string));
            Firmware = RunSafe(() => image.GetTag(new TagId(TagType.RawCapture, 769, default(ImageTagCategory))).StringValue, nameof(Firmware), default(string));
            Xmp = RunSafe(() => image.GetTag(TagId.XmpPacket).StringValue, fallback: default(string));
            // No camera name is read from the image; it starts as "Unknown" and, being writable,
            // can be set later.
            CameraName = "Unknown";
        }

        /// <summary>
        /// Copies every prototype field except width, height, orientation and serial number, which
        /// come from the arguments, and CameraName, which is reset rather than copied.
        /// </summary>
        internal ImageMetadata(
            ImageMetadata prototype,
            int width,
            int height,
            RawRotationAngle orientation,
            string cameraSerialNo)
        {
            this.GpsEventId = prototype.GpsEventId; 
            this.Roll = prototype.Roll;
            this.Pitch = prototype.Pitch; 
            this.Yaw = prototype.Yaw; 
            this.YawRef = prototype.YawRef; 
            this.Latitude = prototype.Latitude; 
            this.Longitude = prototype.Longitude; 
            this.Altitude = prototype.Altitude; 
            this.GpsTimeStampUTC = prototype.GpsTimeStampUTC; 
            this.Iso = prototype.Iso;
            this.Aperture = prototype.Aperture; 
            this.ShutterSpeed = prototype.ShutterSpeed; 
            this.ExposureBias = prototype.ExposureBias; 
            this.Model = prototype.Model; 
            this.CaptureNumber = prototype.CaptureNumber; 
            this.DateTimeOriginal = prototype.DateTimeOriginal; 
            this.FocalLength = prototype.FocalLength; 
            this.BlackTimeStamp = prototype.BlackTimeStamp; 
            this.CaptureTimeStamp = prototype.CaptureTimeStamp; 
            this.ImageFrameTemperature = prototype.ImageFrameTemperature;
            this.BlackFrameTemperature = prototype.BlackFrameTemperature; 
            this.ImageFrameTempStart = prototype.ImageFrameTempStart; 
            this.ShutterTemperature = prototype.ShutterTemperature; 
            this.PixelSizeUm = prototype.PixelSizeUm;
            this.Lens = prototype.Lens;
            this.Firmware = prototype.Firmware;
            this.Xmp = prototype.Xmp;
            this.Width = width;
            this.Height = height;
            this.Orientation = orientation;
            this.CameraSerialNo = cameraSerialNo;
            CameraName = "Unknown";
        }

        private enum RawCaptureTag
        {
            kRawCapTagImageFrameTemperature = 0x210,
            kRawCapTagBlackFrameTemperature = 0x211,
            kRawCapTagImageFrameTempStart = 0x257,
            kRawCapTagLensShutterTemperature = 0x41b,
        };

        /// <summary>
        /// Returns the tag only when TagExists reports it; absence gives null silently, and an
        /// exception from either call is logged under fieldName and also gives null.
        /// </summary>
        static ImageTag? GetTag(RawImage image, TagId tagId, string fieldName)
        {
            try
            {
                if (image.TagExists(tagId))
                    return image.GetTag(tagId);
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"Exception during initializing of image metadata field {fieldName}.");
            }
            return default;
        }

        /// <summary>
        /// Reads without a field name are logged as "?".
        /// </summary>
        static T RunSafe<T>(Func<T> func, string fieldName = "?", T fallback = default)
        {
            try
            {
                return func();
            }
            catch (Exception e)
            {
                Logger.LogError(e, $"Exception during initializing of image metadata field {fieldName}.");
            }
            return fallback;
        }

        private static ulong TryParseHexUniqueId(string uniqueId)
        {
            // Keeps only the characters after the first 24. Exactly 24 leaves an empty string,
            // which fails to parse and gives 0; a shorter or null string throws, which RunSafe
            // turns into 0.
            var captureNumber = uniqueId.Remove(0, 24);

            // The tail is parsed as hexadecimal, so "1A2B" gives 6699; on failure or overflow past
            // 64 bits result stays 0.
            ulong.TryParse(captureNumber, NumberStyles.HexNumber, null, out var result);
            return result;
        }

        /// <summary>
        /// Maps the stored code to clockwise degrees: 0 to Zero, 1 to CW90, 3 to CW180 and 2 to
        /// CW270, so code 2 is not 180.
        /// </summary>
        private static RawRotationAngle GetRawRotationAngle(uint orientation)
        {
            if (orientation == 0)
                return RawRotationAngle.Zero;
            if (orientation == 1)
                return RawRotationAngle.CW90;
            if (orientation == 3)
                return RawRotationAngle.CW180;
            if (orientation == 2)
                return RawRotationAngle.CW270;

            throw new ArgumentException($"Unsupported image orientation value {orientation}", nameof(orientation));
        }

        /// <summary>
        /// Whole seconds go to the constructor and the fraction is added as ticks: Seconds 12.5
        /// gives 125000000 ticks, modulo 10000000 leaves 5000000, half a second.
        /// </summary>
        static DateTime GpsDateTimeUTC(GpsDateTimeComponents gtc)
        {
            // A GPS-time stamp is shifted back by the leap-second count from DateTimeExtensions to
            // reach UTC; any other stamp is taken as UTC already.
            var leap = gtc.IsGpsTime ? new TimeSpan(0, 0, -DateTimeExtensions.GpsLeapSeconds) : TimeSpan.Zero;
            if (gtc.HasDate)
                return (new DateTime(
                    (int)gtc.Year,
                    (int)gtc.Month,
                    (int)gtc.Day,
                    gtc.Hours,
                    gtc.Minutes,
                    (int)gtc.Seconds, 0, DateTimeKind.Utc) + leap)
                    .AddTicks((long)(gtc.Seconds * 1e7) % 10000000);

            // Without a date the time is placed on today's UTC date, then moved by one day if that
            // puts it more than 12 hours from now.
            var now = DateTime.UtcNow;
            var dt = new DateTime(
                now.Year,
                now.Month,
                now.Day,
                gtc.Hours,
                gtc.Minutes,
                (int)gtc.Seconds, 0, DateTimeKind.Utc) + leap;
            dt = dt.AddTicks((long)(gtc.Seconds * 1e7) % 10000000);

            var diff = dt - now;
            // diff.Hours is the hour component, not TotalHours, so it runs from -23 to 23.
            // Example: now 00:30, stamp 23:50 gives diff 23:20, Hours 23, so dt moves back to
            // yesterday.
            if (diff.Hours > 12)
            {
                dt -= new TimeSpan(1, 0, 0, 0);
            }
            else if (diff.Hours < -12)
            {
                dt += new TimeSpan(1, 0, 0, 0);
            }
            return dt;
        }
    }

}
