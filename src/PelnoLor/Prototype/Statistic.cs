/*
 * Serializable statistic prototype whose stored visibility text is converted to Internal or
 * External each time Visibility is read.
 */
using System;
using UnityEngine;
using PelnoLor;

namespace PelnoLor.Prototype
{
    [ Serializable ]
    public class Statistic : BasePrototype
    {
        [ SerializeField ]
        private string visibility;

        public Visibilities Visibility
        {
            get { return visibility.ToEnum< Visibilities >(); }
        }

        public enum Visibilities
        {
            Internal,
            External
        }
    }
}
