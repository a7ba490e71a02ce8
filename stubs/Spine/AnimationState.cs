// Stand-in for the Spine runtime: AnimationState, the tracks of animations set and queued by name. Update advances
// them: an entry raises Complete at the end of its duration (each loop), and a queued entry takes over after its
// delay, raising End for the old entry and Start for the new one. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace Spine
{
    public class AnimationState
    {
        public delegate void TrackEntryDelegate(TrackEntry trackEntry);

        public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

        // Length of an animation that the skeleton data does not hold.
        public const float DefaultDuration = 1f;

        // Slack for the rounding of summed frame times when an entry's end or a queued entry's start is reached.
        private const float Tolerance = 1e-4f;

        private readonly SkeletonData data;
        private readonly List<TrackEntry> tracks = new List<TrackEntry>();

        public event TrackEntryDelegate Start;

        public event TrackEntryDelegate End;

        public event TrackEntryDelegate Complete;

        // Raised by keyed user events; the stand-in's animations have none.
        public event TrackEntryEventDelegate Event;

        public AnimationState(SkeletonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            this.data = data;
        }

        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, FindAnimation(animationName), loop);
        }

        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }
            TrackEntry entry = new TrackEntry(animation, loop, 0f);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            return AddAnimation(trackIndex, FindAnimation(animationName), loop, delay);
        }

        public TrackEntry AddAnimation(int trackIndex, Animation animation, bool loop, float delay)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                TrackEntry first = new TrackEntry(animation, loop, Math.Max(0f, delay));
                SetCurrent(trackIndex, first);
                return first;
            }
            while (last.next != null)
            {
                last = last.next;
            }
            if (delay <= 0f)
            {
                // Starts when the entry before it finishes its current loop, moved by the (negative) delay.
                float duration = last.Animation.Duration;
                delay = duration > 0f ? Math.Max(0f, delay + duration * (1 + (int)(last.TrackTime / duration))) : 0f;
            }
            TrackEntry entry = new TrackEntry(animation, loop, delay);
            last.next = entry;
            return entry;
        }

        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null)
            {
                return;
            }
            current.next = null;
            tracks[trackIndex] = null;
            RaiseEntry(End, current);
        }

        public void Update(float delta)
        {
            for (int i = 0; i < tracks.Count; i++)
            {
                TrackEntry current = tracks[i];
                if (current == null)
                {
                    continue;
                }
                float currentDelta = delta;
                if (current.Delay > 0f)
                {
                    current.Delay -= currentDelta;
                    if (current.Delay > 0f)
                    {
                        continue;
                    }
                    currentDelta = -current.Delay;
                    current.Delay = 0f;
                }
                current.lastTime = current.TrackTime;
                current.TrackTime += currentDelta;
                if (Completed(current))
                {
                    RaiseEntry(Complete, current);
                    if (tracks[i] != current)
                    {
                        continue;
                    }
                }
                TrackEntry next = current.next;
                if (next != null && current.TrackTime + Tolerance >= next.Delay)
                {
                    float leftover = Math.Max(0f, current.TrackTime - next.Delay);
                    next.Delay = 0f;
                    SetCurrent(i, next);
                    next.TrackTime = leftover;
                }
            }
        }

        // True when anything is playing. The pose itself is not computed: nothing is drawn.
        public bool Apply(Skeleton skeleton)
        {
            if (skeleton == null)
            {
                throw new ArgumentNullException("skeleton");
            }
            foreach (TrackEntry entry in tracks)
            {
                if (entry != null && entry.Delay <= 0f)
                {
                    return true;
                }
            }
            return false;
        }

        private Animation FindAnimation(string animationName)
        {
            if (animationName == null)
            {
                throw new ArgumentNullException("animationName");
            }
            return data.FindAnimation(animationName) ?? new Animation(animationName, DefaultDuration);
        }

        // A looping entry completes at the end of each loop, any other entry once at the end of its duration.
        private static bool Completed(TrackEntry entry)
        {
            float duration = entry.Animation.Duration;
            if (entry.Loop && duration > 0f)
            {
                return (int)((entry.TrackTime + Tolerance) / duration) > (int)((entry.lastTime + Tolerance) / duration);
            }
            if (entry.completed || entry.TrackTime + Tolerance < duration)
            {
                return false;
            }
            entry.completed = true;
            return true;
        }

        private void SetCurrent(int trackIndex, TrackEntry entry)
        {
            while (tracks.Count <= trackIndex)
            {
                tracks.Add(null);
            }
            TrackEntry previous = tracks[trackIndex];
            tracks[trackIndex] = entry;
            if (previous != null)
            {
                previous.next = null;
                RaiseEntry(End, previous);
            }
            RaiseEntry(Start, entry);
        }

        private void RaiseEntry(TrackEntryDelegate handler, TrackEntry entry)
        {
            if (handler != null)
            {
                handler(entry);
            }
        }
    }
}
