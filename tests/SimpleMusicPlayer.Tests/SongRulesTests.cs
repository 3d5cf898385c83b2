/*
 * Checks Queue and Song from the data models directly. Queue numbers songs from 1 in the order
 * they were added and renumbers the ones left after each take or removal. Songs are equal only by
 * an assigned UniqueId, and ValueChanged fires only when a value really changes.
 */
using System.Collections.Generic;
using SimpleMusicPlayer.DataModels;
using Xunit;

namespace SimpleMusicPlayer.Tests
{
    public class SongRulesTests
    {
        static Song NewSong(string path)
        {
            return new Song { FullFilePath = path };
        }

        [Fact]
        public void QueueNumbersFollowAddTakeAndRemove()
        {
            Song a = NewSong("/a.mp3"), b = NewSong("/b.mp3"), c = NewSong("/c.mp3");
            var queue = new Queue();
            queue.Add(a);
            queue.Add(b);
            queue.Add(c);
            Assert.Equal(new[] { 1, 2, 3 }, new[] { a.QueueNumber, b.QueueNumber, c.QueueNumber });

            // GetNext returns the head and clears its queue state; b and c move up to 1 and 2.
            Assert.Same(a, queue.GetNext());
            Assert.False(a.InQueue);
            Assert.Equal(0, a.QueueNumber);
            Assert.Equal(new[] { 1, 2 }, new[] { b.QueueNumber, c.QueueNumber });

            queue.Remove(b);
            Assert.False(b.InQueue);
            Assert.Equal(1, c.QueueNumber);

            // After Clear, GetNext returns null instead of throwing, and every queued song falls
            // back to 0.
            queue.Clear();
            Assert.False(queue.HasNext());
            Assert.Null(queue.GetNext());
            Assert.Equal(0, c.QueueNumber);
        }

        [Fact]
        public void SongsAreEqualByAssignedIdOnly()
        {
            Song a = NewSong("/a.mp3");
            var copy = new Song { UniqueId = a.UniqueId };
            Assert.True(a.Equals(copy));
            Assert.False(a.Equals(NewSong("/b.mp3")));
            var unassigned = new Song();
            // A Song with no id assigned is not equal even to itself.
            Assert.False(unassigned.Equals(unassigned));
        }

        [Fact]
        public void ValueChangedOnlyOnRealChange()
        {
            Song song = NewSong("/a.mp3");
            var changes = new List<SongValueChange>();
            song.ValueChanged += (source, args) => changes.Add(args.valueChange);

            song.HasError = true;
            song.HasError = true;
            // InQueue already starts false, so setting it false raises no event; repeated values
            // raise no second event.
            song.InQueue = false;
            song.QueueNumber = 2;
            song.QueueNumber = 2;

            Assert.Equal(new[] { SongValueChange.HasError, SongValueChange.QueueNumber }, changes);
        }
    }
}
