/*
 * Keeps all playlists in a single file, playlist.xml in the app's personal folder, laid out as
 * root, then playlist elements with a name attribute, then song elements with one child per field.
 * The constructor loads or creates the document once and keeps it in xmlDocument. Each public
 * change edits that tree and then rewrites the whole file through SaveDocument. Reading a playlist
 * turns each song element back into a Song through the shared SongCreator, while writing uses
 * AddSongToElement with the same tag constants. These constants therefore define the file format
 * for both classes, and songs within a playlist are found by their id attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Android.Content;
using SimpleMusicPlayer.DataModels;
using SimpleMusicPlayer.Services;
using SimpleMusicPlayer.Tools;

[assembly: Xamarin.Forms.Dependency(typeof(SimpleMusicPlayer.Droid.Tools.XmlHandler))]

namespace SimpleMusicPlayer.Droid.Tools
{
	public class XmlHandler : IXmlHandler
	{
		/// <summary>
		/// In-memory copy of the whole file; every read and edit goes through it.
		/// </summary>
		XDocument xmlDocument;

		public const string FileName = "playlist.xml";
		public const string RootXmlTag = "root";
		public const string PlaylistXmlTag = "playlist";
		public const string SongXmlTag = "song";
		public const string TitleXmlTag = "title";
		public const string ArtistXmlTag = "artist";
		public const string AlbumartistXmlTag = "albumartist";
		public const string AlbumXmlTag = "album";
		public const string GenreXmlTag = "genre";
		public const string YearXmlTag = "year";
		public const string PlaylengthXmlTag = "playlength";
		public const string DurationXmlTag = "duration";
		public const string FilepathXmlTag = "filepath";
		public const string FilenameXmlTag = "filename";
		public const string FiletypeXmlTag = "filetype";
		public const string NameXmlAttr = "name";
		public const string IdXmlAttr = "id";

		public const string stdPlaylistName = "standard";

		public XmlHandler()
		{
			InitializeDocument();
		}

		/// <summary>
		/// Only the first call does any work. A missing file is replaced by a new document that
		/// holds just the standard playlist, and it is saved at once. Only FileNotFoundException is
		/// handled, so other load errors reach the caller.
		/// </summary>
		private void InitializeDocument()
		{
			if (xmlDocument != null)
			{
				return;
			}

			string filepath = GetPlaylistFilePath();

			try
			{
				xmlDocument = XDocument.Load(filepath);
			}
			catch (FileNotFoundException)
			{
				CreateDocument();
			}
		}

		private string GetPlaylistFilePath()
		{
			// On Android, SpecialFolder.Personal resolves to the app's private files directory.
			string path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			var filePath = Path.Combine(path, XmlHandler.FileName);
			return filePath;
		}

		/// <summary>
		/// Uses the first attribute of each playlist element as its name, which is the name
		/// attribute that CreatePlaylist and CreateDocument write. Names come back in document
		/// order.
		/// </summary>
		public IList<String> GetPlaylists()
		{
			List<string> playlistNames = new List<string>();

			foreach (var playlist in xmlDocument.XPathSelectElements(XmlHandler.RootXmlTag + "/" + XmlHandler.PlaylistXmlTag))
			{
				var nameAttr = playlist.FirstAttribute;
				String name = nameAttr.Value;

				playlistNames.Add(name);
			}

			return playlistNames;
		}

		/// <summary>
		/// InitializeDocument returns at once here, since the constructor has already loaded the
		/// document.
		/// </summary>
		public Playlist GetStdPlaylist()
		{
			InitializeDocument();
			return GetPlaylist(stdPlaylistName);
		}

		public string GetStdPlaylistName()
		{
			return stdPlaylistName;
		}

		public Playlist FetchPlaylist(string name)
		{
			return GetPlaylist(name);
		}

		/// <summary>
		/// Returns null when no playlist has this name. Otherwise each child element becomes one
		/// Song, in document order.
		/// </summary>
		private Playlist GetPlaylist(string name)
		{
			XElement playlistElement = GetPlaylistElement(name);
			if (playlistElement == null)
			{
				return null;
			}
			
			IEnumerable<XElement> songsInPlaylist = playlistElement.Elements();
			var songList = new List<Song>();

			foreach (XElement songElement in songsInPlaylist)
			{
				Song song = MusicPlayerService.Instance.SongCreator.CreateNewSong(songElement);
				songList.Add(song);
			}

			Playlist newPlaylist = new Playlist(songList.ToArray());
			newPlaylist.SetName(name);

			return newPlaylist;
		}

		/// <summary>
		/// Appends a new, empty playlist under root without checking the name. If two playlists
		/// share a name, GetPlaylistElement finds only the first.
		/// </summary>
		public void CreatePlaylist(string name)
		{
			XElement root = xmlDocument.XPathSelectElement(XmlHandler.RootXmlTag);

			XAttribute attr = new XAttribute(XmlHandler.NameXmlAttr, name);
			var listElement  = new XElement(XmlHandler.PlaylistXmlTag, attr);
			root.Add(listElement);

			SaveDocument();
		}

		public void RemovePlaylist(string name)
		{
			RemovingPlaylist(name);
			SaveDocument();
		}

		/// <summary>
		/// Removes the first playlist with this exact name.
		/// </summary>
		private void RemovingPlaylist(string name)
		{
			XElement playlistElement = GetPlaylistElement(name);

			playlistElement.Remove();
		}

		/// <summary>
		/// Compares the name attribute by exact, case-sensitive string match and returns the first
		/// match, or null.
		/// </summary>
		private XElement GetPlaylistElement(string playlistName)
		{
			XElement playlistElement = xmlDocument.Elements(XmlHandler.RootXmlTag).Elements(XmlHandler.PlaylistXmlTag)
				.FirstOrDefault(element => (string)element.Attribute(XmlHandler.NameXmlAttr) == playlistName);

			return playlistElement;
		}

		private void CreateDocument()
		{
			xmlDocument = new XDocument();
			XElement root = new XElement(XmlHandler.RootXmlTag);
			XAttribute attr = new XAttribute(XmlHandler.NameXmlAttr, stdPlaylistName);
			XElement stdPlaylist = new XElement(XmlHandler.PlaylistXmlTag, attr);

			root.Add(stdPlaylist);
			xmlDocument.Add(root);

			SaveDocument();
		}

		/// <summary>
		/// Songs are appended to the playlist named by MusicPlayerService's current playlist, not
		/// one chosen by the caller. Null or empty input returns before anything is saved.
		/// </summary>
		public void AddSongsToPlaylist (Song[] songs)
		{
			if(songs == null || songs.Length == 0)
			{
				return;
			}

			XElement playlistElement = GetPlaylistElement(MusicPlayerService.Instance.CurrentPlaylist.Name);

			foreach (Song song in songs)
			{
				AddSongToElement(playlistElement, song);
			}

			SaveDocument();
		}

		/// <summary>
		/// The songs are rebuilt from the in-memory list and saved, also when the list is empty
		/// and AddSongsToPlaylist returns before saving.
		/// </summary>
		public void RefreshPlaylist ()
		{
			Playlist currentPlaylist = MusicPlayerService.Instance.CurrentPlaylist;
			XElement playlistElement = GetPlaylistElement(currentPlaylist.Name);
			playlistElement.RemoveNodes();

			Song[] songsArray = currentPlaylist.SongList.ToArray();
			AddSongsToPlaylist(songsArray);
			SaveDocument();
		}

		public void ClearPlaylist(String name)
		{
			XElement playlistElement = GetPlaylistElement(name);

			if (playlistElement != null)
			{
				playlistElement.RemoveNodes();

				SaveDocument();
			}
		}

		/// <summary>
		/// Null fields are left out, and duration is written only when it is nonzero, so on reading
		/// the missing children leave the Song defaults. The id is always written, so FindSong can
		/// find the element later.
		/// </summary>
		private void AddSongToElement (XElement parent, Song song)
		{
			XElement songElement = new XElement(XmlHandler.SongXmlTag);

			songElement.SetAttributeValue(XmlHandler.IdXmlAttr, song.UniqueId);

			if (song.Title != null)
			{
				AddElementToParent(songElement, XmlHandler.TitleXmlTag, song.Title);
			}

			if (song.Artist != null)
			{
				AddElementToParent(songElement, XmlHandler.ArtistXmlTag, song.Artist);
			}

			if (song.AlbumArtist != null)
			{
				AddElementToParent(songElement, XmlHandler.AlbumartistXmlTag, song.AlbumArtist);
			}

			if (song.Album != null)
			{
				AddElementToParent(songElement, XmlHandler.AlbumXmlTag, song.Album);
			}

			if (song.Genre != null)
			{
				AddElementToParent(songElement, XmlHandler.GenreXmlTag, song.Genre);
			}

			if (song.Year != null)
			{
				AddElementToParent(songElement, XmlHandler.YearXmlTag, song.Year);
			}

			if (song.PlayLength != null)
			{
				AddElementToParent(songElement, XmlHandler.PlaylengthXmlTag, song.PlayLength);
			}

			if (song.Duration != 0)
			{
				AddElementToParent(songElement, XmlHandler.DurationXmlTag, song.Duration);
			}

			if (song.FullFilePath != null)
			{
				AddElementToParent(songElement, XmlHandler.FilepathXmlTag, song.FullFilePath);
			}

			if (song.FileType != null)
			{
				AddElementToParent(songElement, XmlHandler.FiletypeXmlTag, song.FileType);
			}

			if (song.FileName != null)
			{
				AddElementToParent(songElement, XmlHandler.FilenameXmlTag, song.FileName);
			}

			parent.Add(songElement);
		}

		private void AddElementToParent(XElement parent, string elementName, string value)
		{ 
			XElement element = new XElement(elementName);
			element.Value = value;
			parent.Add(element);
		}

		/// <summary>
		/// Writes the number as decimal text, so 215000 becomes "215000", which Int32.Parse reads
		/// back.
		/// </summary>
		private void AddElementToParent(XElement parent, string elementName, int value)
		{
			XElement element = new XElement(elementName);
			element.Value = "" + value;
			parent.Add(element);
		}

		private Song GetSongFromElement(XElement songElement)
		{
			return MusicPlayerService.Instance.SongCreator.CreateNewSong(songElement);
		}

		public void RemoveSongFromPlaylist(Song song, string playlistName)
		{
			RemoveSong(song, playlistName);

			SaveDocument();
		}

		private void RemoveSong(Song song, string playlistName)
		{
			XElement playlistElement = GetPlaylistElement(playlistName);

			var songEle = FindSong(playlistElement, song);

			if (songEle != null)
			{
				songEle.Remove();
			}
		}

		private XElement FindSong (XElement playlist, Song song)
		{
			string songXPath = XmlHandler.SongXmlTag + "[@" + XmlHandler.IdXmlAttr +"='" + song.UniqueId + "']";
			return playlist.XPathSelectElement(songXPath);
		}

		/// <summary>
		/// newPos counts positions after the song has been taken out. For example, with A, B, C, D
		/// and A moved to 2, removal leaves B, C, D, and index 2 is D, so the result is B, C, A, D.
		/// A position at or beyond the remaining count puts the song at the end.
		/// </summary>
		public void MoveSong(Song song, int newPos, string playlistName)
		{
			XElement playlistElement = GetPlaylistElement(playlistName);

			XElement songEle = FindSong(playlistElement, song);
			
			songEle.Remove();

			IEnumerable<XElement> songElements = playlistElement.Elements();

			int count = 0;
			XElement swapElement = null;

			foreach(XElement songElement in songElements)
			{
				if(count == newPos)
				{
					swapElement = songElement;
					break;
				}
				count ++;
			}
			if (swapElement != null)
			{
				swapElement.AddBeforeSelf(songEle);

				SaveDocument();
			}
			else
			{
				playlistElement.Add(songEle);

				SaveDocument();
			}
		}

		/// <summary>
		/// Overwrites the whole file with the in-memory document after each change.
		/// </summary>
		private void SaveDocument()
		{
			string filepath = GetPlaylistFilePath();

			xmlDocument.Save(filepath);
		}
	}
}
