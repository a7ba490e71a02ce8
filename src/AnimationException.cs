/*
 * Exception type thrown by the animation classes when path or point data is invalid.
 */
using System;

public class AnimationException : Exception {
    public AnimationException(string message) : base(message) { }
}
