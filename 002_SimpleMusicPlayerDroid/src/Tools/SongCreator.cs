/*
 * Builds Song objects in two ways: from folder items, by reading their tag metadata with
 * FFmpegMediaMetadataRetriever, and from song XML elements in the format XmlHandler writes.
 * CreateSongs creates one retriever and shares it through the reader field with the private
 * CreateNewSong overload, so that overload works only during a CreateSongs call. Items whose file
 * type the playlist handler does not accept are skipped, and files that throw while being read are
 * dropped without notice.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Xml.XPath;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Tools;
using Wseemann.Media;
using SimpleMusicPlayer.Services;

[assembly: Xamarin.Forms.Dependency(typeof(SimpleMusicPlayer.Droid.Tools.SongCreator))]

namespace SimpleMusicPlayer.Droid.Tools
{
	public class SongCreator : ISongCreator
	{
		private FFmpegMediaMetadataRetriever reader;

		/// <summary>
		/// Returns null for null input, but an empty list when no item is playable or readable. For
		/// example, three items where one has a non-music type and one throws while being read give
		/// a list with one song. Songs keep the order of the input array.
		/// </summary>
		public IList<Song> CreateSongs(IFolderItem[] items)
		{
			if (items == null)
			{
				return null;
			}

			IList<Song> songs = new List<Song>();

			reader = new FFmpegMediaMetadataRetriever();

			for (int i = 0; i < items.Length; i++)
			{
				if (IsPlayableFile(items[i]))
				{
					try
					{
						Song song = CreateNewSong(items[i]);

						songs.Add(song);
					}
					catch (Exception)
					{
					}
				}
			}
			// Frees the retriever once every item has been read.
			reader.Release();
			reader = null;
			return songs;
		}

		/// <summary>
		/// Missing tags become empty strings, with two exceptions. The title falls back to the file
		/// name, and the duration keeps the Song default when it is absent or not an integer.
		/// </summary>
		private Song CreateNewSong(IFolderItem item)
		{
			Song newSong = new Song();

			newSong.FileName = item.Name;
			newSong.FileType = item.FileType;
			newSong.FullFilePath = item.FullPath;
			
			reader.SetDataSource(item.FullPath);

			newSong.Title = reader.ExtractMetadata("title");
			if (newSong.Title == null)
			{
				newSong.Title = item.Name;
			}
			newSong.Album = reader.ExtractMetadata("album");
			if (newSong.Album == null)
			{
				newSong.Album = "";
			}
			newSong.AlbumArtist = reader.ExtractMetadata("album_artist");
			if (newSong.AlbumArtist == null)
			{
				newSong.AlbumArtist = "";
			}
			newSong.Artist = reader.ExtractMetadata("artist");
			if (newSong.Artist == null)
			{
				newSong.Artist = "";
			}
			// The retriever returns the duration as text. A value such as "215000" is parsed to
			// 215000, and a non-numeric value is ignored.
			string duration = reader.ExtractMetadata("duration");
			if (duration != null)
			{
				try
				{
					newSong.Duration = GetIntValue(duration);
				}
				catch (FormatException)
				{
				}
			}
			newSong.Genre = reader.ExtractMetadata("genre");
			if (newSong.Genre == null)
			{
				newSong.Genre = "";
			}
			newSong.Year = reader.ExtractMetadata("date");
			if (newSong.Year == null)
			{
				newSong.Year = "";  // UNKNOWN
			}

			return newSong;
		}

		/// <summary>
		/// Returns null unless the element is named song. Child elements are matched by local name,
		/// and unknown ones are ignored. The id attribute and the duration child go through
		/// Int32.Parse, so a non-integer value throws to the caller here.
		/// </summary>
		public Song CreateNewSong (XElement songElement)
		{
			if (songElement == null || songElement.Name != XmlHandler.SongXmlTag)
			{
				return null;
			}

			Song newSong = new Song();
			XAttribute attrId = songElement.Attribute(XmlHandler.IdXmlAttr);

			if (attrId != null)
			{
				newSong.UniqueId = GetIntValue(attrId.Value);
			}

			IEnumerable<XElement> childNodes = songElement.Elements();
			
			foreach (XElement node in childNodes)
			{
				var nodeName = node.Name.LocalName;
				var nodeValue = node.Value;

				if (nodeValue != null)
				{
					switch (nodeName)
					{
						case XmlHandler.AlbumartistXmlTag:
							newSong.AlbumArtist = nodeValue;
							break;
						case XmlHandler.AlbumXmlTag:
							newSong.Album = nodeValue;
							break;
						case XmlHandler.ArtistXmlTag:
							newSong.Artist = nodeValue;
							break;
						case XmlHandler.DurationXmlTag:
							newSong.Duration = GetIntValue(nodeValue);
							break;
						case XmlHandler.FilenameXmlTag:
							newSong.FileName = nodeValue;
							break;
						case XmlHandler.FilepathXmlTag:
							newSong.FullFilePath = nodeValue;
							break;
						case XmlHandler.FiletypeXmlTag:
							newSong.FileType = nodeValue;
							break;
						case XmlHandler.GenreXmlTag:
							newSong.Genre = nodeValue;
							break;
						case XmlHandler.PlaylengthXmlTag:
							newSong.PlayLength = nodeValue;
							break;
						case XmlHandler.TitleXmlTag:
							newSong.Title = nodeValue;
							break;
						case XmlHandler.YearXmlTag:
							newSong.Year = nodeValue;
							break;
					}
				}
			}
			return newSong;
		}

		/// <summary>
		/// Int32.Parse throws FormatException on non-numeric text and OverflowException outside the
		/// Int32 range.
		/// </summary>
		private int GetIntValue(String convert)
		{
			return Int32.Parse(convert);
		}

		/// <summary>
		/// Checks the type string against the playlist handler of the shared MusicPlayerService
		/// instance. A null type counts as not playable.
		/// </summary>
		private bool IsPlayableFile(IFolderItem item)
		{
			string itemType = item.FileType;
			if (itemType != null)
			{
				if(MusicPlayerService.Instance.PlaylistHandler.IsMusicFile(itemType))
				{
					return true;
				}
			}
			return false;
		}
	}
}
