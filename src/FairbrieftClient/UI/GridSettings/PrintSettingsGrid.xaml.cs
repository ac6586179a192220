/*
 * Backs a grid that shows print settings as bindable dependency properties: border use, color,
 * duplex, paper weight, the chosen envelope and the list of envelopes offered. None of these
 * properties has a change callback here, so values only move through bindings set up by the markup
 * and its host. Features is a read-only pass-through to the global settings manager and is read
 * fresh on each get.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Alvavex.Wrappers;
using static Alvavex.Wrappers.FairbrieftPrinterSettings;
using System;

namespace FairbrieftClient.UI.GridSettings
{
    public partial class PrintSettingsGrid
    {
        /// <summary>
        /// The border is on by default. The settings below register no default, so they start at
        /// false or at the enum's zero value.
        /// </summary>
        public static readonly DependencyProperty UseBorderProperty = DependencyProperty.Register("UseBorder", typeof(bool), typeof(PrintSettingsGrid), new PropertyMetadata(true));
        [System.ComponentModel.Bindable(true)]
        public bool UseBorder
        {
            get
            {
                return (bool)GetValue(UseBorderProperty);
            }
            set
            {
                SetValue(UseBorderProperty, value);
            }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(bool), typeof(PrintSettingsGrid));
        public bool Color
        {
            get
            {
                return (bool)GetValue(ColorProperty);
            }
            set
            {
                SetValue(ColorProperty, value);
            }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty DuplexProperty = DependencyProperty.Register("Duplex", typeof(bool), typeof(PrintSettingsGrid));
        public bool Duplex
        {
            get
            {
                return (bool)GetValue(DuplexProperty);
            }
            set
            {
                SetValue(DuplexProperty, value);
            }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty GrammageProperty = DependencyProperty.Register("Grammage", typeof(Grammage), typeof(PrintSettingsGrid));
        public Grammage Grammage
        {
            get
            {
                return (Grammage)GetValue(GrammageProperty);
            }
            set
            {
                SetValue(GrammageProperty, value);
            }
        }

        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty EnvelopeProperty = DependencyProperty.Register("Envelope", typeof(Envelope), typeof(PrintSettingsGrid));
        public Envelope Envelope
        {
            get
            {
                return (Envelope)GetValue(EnvelopeProperty);
            }
            set
            {
                SetValue(EnvelopeProperty, value);
            }
        }

        /// <summary>
        /// The default is one collection holding every Envelope member, built once when the
        /// property is registered. WPF hands that same instance to every grid that keeps the
        /// default, so adding or removing items on one grid's list shows up in all of them unless a
        /// grid is given its own collection.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public static readonly DependencyProperty AvailableEnvelopesProperty = DependencyProperty.Register("AvailableEnvelopes", typeof(ObservableCollection<Envelope>), typeof(PrintSettingsGrid), new PropertyMetadata(new ObservableCollection<Envelope>((Envelope[]) Enum.GetValues(typeof(Envelope)))));
        public ObservableCollection<Envelope> AvailableEnvelopes
        {
            get
            {
                return (ObservableCollection<Envelope>)GetValue(AvailableEnvelopesProperty);
            }
            set
            {
                SetValue(AvailableEnvelopesProperty, value);
            }
        }

        /// <summary>
        /// Returns the settings' current Features object on each read. The property cannot be set,
        /// so the grid never holds its own copy.
        /// </summary>
        public IFeatures Features
        {
            get
            {
                return SettingsManager.Instance.Settings.Features;
            }
        }

        public PrintSettingsGrid()
        {
            InitializeComponent();
        }
    }
}
