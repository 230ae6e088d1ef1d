/*
 * Classifies WITSML 2.0 XML files by their root element, reads them into a WitsmlPackage, and
 * writes a package out as a ZIP archive. ReadFromFile asks GetObjectType for the root's type, then
 * deserializes with the matching cached serializer into one property of the caller's package, so
 * calls over several files build up one package. CreateWitsmlPackage writes each qualifying object
 * to its own XML file in a temporary folder, zips that folder, then deletes it.
 */
using Energistics.DataAccess;
using System;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using WITSML.dto;
using WITSML.enums;
using System.IO;
using Energistics.DataAccess.WITSML200;

namespace WITSML
{
	public class WitsmlFile
	{
		/// <summary>
		/// Each serializer is built once and shared by every call, since constructing an
		/// XmlSerializer is costly.
		/// </summary>
		private static readonly XmlSerializer WellSerializer = new XmlSerializer(typeof(Well));
		private static readonly XmlSerializer WellboreSerializer = new XmlSerializer(typeof(Wellbore));
		private static readonly XmlSerializer TrajectorySerializer = new XmlSerializer(typeof(Trajectory));
		private static readonly XmlSerializer WellboreGeometrySerializer = new XmlSerializer(typeof(WellboreGeometry));
		private static readonly XmlSerializer WellboreCompletionSerializer = new XmlSerializer(typeof(WellboreCompletion));
		private static readonly XmlSerializer DownholeComponentSerializer = new XmlSerializer(typeof(DownholeComponent));
		private static readonly XmlSerializer StimJobSerializer = new XmlSerializer(typeof(StimJob));

		/// <summary>
		/// Reading each field ensures the static initializers have run, so the serializers are
		/// built here rather than on the first read.
		/// </summary>
		public static void WarmUp()
		{
			//Initialize Serializer, it's a bit slow on first run
			_ = WellSerializer;
			_ = WellboreSerializer;
			_ = TrajectorySerializer;
			_ = WellboreGeometrySerializer;
			_ = WellboreCompletionSerializer;
			_ = DownholeComponentSerializer;
			_ = StimJobSerializer;
		}

		public static WitsmlObjectType GetObjectType(string file)
		{
			// Any failure, such as a missing file or malformed XML, is swallowed and reported as
			// Unknown.
			try
			{
				using (var reader = XmlReader.Create(file))
				{
					// Skips the XML declaration, comments and whitespace so the reader sits on the
					// root element.
					reader.MoveToContent();

					// A Well root in a namespace lacking "witsmlv2" still gives Unknown.
					if (!reader.NamespaceURI.Contains("witsmlv2"))
						return WitsmlObjectType.Unknown;

					switch (reader.LocalName)
					{
						case "Well": return WitsmlObjectType.Well;
						case "Wellbore": return WitsmlObjectType.Wellbore;
						case "Trajectory": return WitsmlObjectType.Trajectory;
						case "WellboreGeometry": return WitsmlObjectType.WellboreGeometry;
						case "WellboreCompletion": return WitsmlObjectType.WellboreCompletion;
						case "DownholeComponent": return WitsmlObjectType.DownholeComponent;
						case "StimJob": return WitsmlObjectType.StimJob;
						default: return WitsmlObjectType.Unknown;
					}
				}
			}
			catch
			{
				// fall through to Unknown
			}

			return WitsmlObjectType.Unknown;
		}

		private static T Deserialize<T>(string filePath, XmlSerializer serializer)
		{
			using (var stream = File.OpenRead(filePath))
			{
				// Reads the file afresh, apart from the reader in GetObjectType; a null or wrongly
				// typed result ends in the exception below.
				var obj = serializer.Deserialize(stream);
				if (obj is T typed)
					return typed;

				throw new InvalidOperationException(
					$"Cannot deserialize '{filePath}' to {typeof(T).Name}.");
			}
		}

		/// <summary>
		/// Only the property for the file's type is set; the others keep their values, and a later
		/// file of the same type replaces the earlier one. The package must not be null.
		/// </summary>
		public static WitsmlPackage ReadFromFile(string filePath, ref WitsmlPackage witsmlPackage)
		{
			var objectType = GetObjectType(filePath);

			switch (objectType)
			{
				case WitsmlObjectType.Well:
					witsmlPackage.Well = Deserialize<Well>(filePath, WellSerializer);
					break;

				case WitsmlObjectType.Wellbore:
					witsmlPackage.Wellbore = Deserialize<Wellbore>(filePath, WellboreSerializer);
					break;

				case WitsmlObjectType.Trajectory:
					witsmlPackage.Trajectory = Deserialize<Trajectory>(filePath, TrajectorySerializer);
					break;

				case WitsmlObjectType.WellboreGeometry:
					witsmlPackage.WellboreGeometry = Deserialize<WellboreGeometry>(filePath, WellboreGeometrySerializer);
					break;

				case WitsmlObjectType.WellboreCompletion:
					witsmlPackage.WellboreCompletion = Deserialize<WellboreCompletion>(filePath, WellboreCompletionSerializer);
					break;

				case WitsmlObjectType.DownholeComponent:
					witsmlPackage.DownholeComponent = Deserialize<DownholeComponent>(filePath, DownholeComponentSerializer);
					break;

				case WitsmlObjectType.StimJob:
					witsmlPackage.StimJob = Deserialize<StimJob>(filePath, StimJobSerializer);
					break;

				// Unknown, from an unrecognised root or a read failure, is rejected here.
				default:
					throw new InvalidOperationException(
						$"Unsupported WITSML object type '{objectType}' in file '{filePath}'.");
			}

			return witsmlPackage;
		}

		/// <summary>
		/// If no object qualifies, the ZIP holds no entries.
		/// </summary>
		public static void CreateWitsmlPackage(WitsmlPackage witsmlPackage, string outputZipFilePath)
		{
			// Create a temporary directory for the package content
			string tempExtractPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

			// The GUID in "N" format, 32 hex digits without hyphens, gives each call its own
			// folder.
			Directory.CreateDirectory(tempExtractPath);

			// The finally block removes the temporary folder even when a write or the zip step
			// fails. The old output is deleted first because ZipFile.CreateFromDirectory throws if
			// the target exists; passing false leaves the folder name out, so entries such as
			// Well.xml sit at the archive root.
			try
			{
				// Check if individual files exist and write them to the temporary folder
				// We need to make sure these objects are not just initialized but populated
				// according to the schema
				if (witsmlPackage.Well != null &&
					!string.IsNullOrEmpty(witsmlPackage.Well?.NumAPI) &&
					!string.IsNullOrEmpty(witsmlPackage.Well?.Citation?.Title))
				{
					// Requires a non-empty NumAPI and citation title.
					EnergisticsFile.WriteFile(Path.Combine(tempExtractPath, "Well.xml"), witsmlPackage.Well);
				}

				// Wellbore likewise needs a non-empty Number and citation title; the objects after
				// it are written whenever they are non-null.
				if (witsmlPackage.Wellbore != null &&
					!string.IsNullOrEmpty(witsmlPackage.Wellbore?.Number) &&
					!string.IsNullOrEmpty(witsmlPackage.Wellbore?.Citation?.Title))
				{
					EnergisticsFile.WriteFile(Path.Combine(tempExtractPath, "Wellbore.xml"), witsmlPackage.Wellbore);
				}

				if (witsmlPackage.DownholeComponent != null)
					EnergisticsFile.WriteFile(Path.Combine(tempExtractPath, "DownholeComponent.xml"), witsmlPackage.DownholeComponent);

				if (witsmlPackage.StimJob != null)
					EnergisticsFile.WriteFile(Path.Combine(tempExtractPath, "StimJob.xml"), witsmlPackage.StimJob);

				if (witsmlPackage.Trajectory != null)
					EnergisticsFile.WriteFile(Path.Combine(tempExtractPath, "Trajectory.xml"), witsmlPackage.Trajectory);

				if (witsmlPackage.WellboreGeometry != null)
					EnergisticsFile.WriteFile(Path.Combine(tempExtractPath, "WellboreGeometry.xml"), witsmlPackage.WellboreGeometry);

				if (witsmlPackage.WellboreCompletion != null)
					EnergisticsFile.WriteFile(Path.Combine(tempExtractPath, "WellboreCompletion.xml"), witsmlPackage.WellboreCompletion);

				// Clean up existing file
				if (File.Exists(outputZipFilePath))
					File.Delete(outputZipFilePath);

				// Create the ZIP
				ZipFile.CreateFromDirectory(
					tempExtractPath,
					outputZipFilePath,
					CompressionLevel.Optimal,
					false);
			}
			finally
			{
				// Clean up temporary files after ZIP is created
				if (Directory.Exists(tempExtractPath))
					Directory.Delete(tempExtractPath, true);
			}
		}
	}
}
