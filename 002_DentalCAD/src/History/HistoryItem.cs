/*
 * Base view model for one row of the history list, built on a Step and recomputing its layout and
 * highlight state from shared sources. Widths follow the history tab's WizardWidth, indented by
 * nesting level, while IsExpanded, IsSelected and SelectionBrush follow HistoryManager's
 * CurrentHistoryItem. ConvertToHistoryObject turns the row into a HistoryObject record, adding
 * tool-specific fields for tool rows.
 */
using Dental.Utils.History;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM;
using Dental.CAD.Models;
using Dental.CAD.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

using Math = System.Math;
using Microsoft.UI.Xaml.Controls;
using Dental.VisLib.XMLUtils;

namespace Dental.CAD.History
{
    public abstract class HistoryItem : ViewModelBase
    {
        private readonly string _title;

        public readonly UIPropertyC<string> SelectionBrush;

        public readonly Step Step;

        public ObservableCollection<HistoryItem> SubItems { get; } = new ObservableCollection<HistoryItem>();

        protected string _icon = null;

        protected HistoryItem(string title, Step step)
        {
            // Construction needs App.Current.MainViewModel to exist, since the width properties
            // bind to its history tab.
            var vm = App.Current.MainViewModel.HistoryTab;
            _title = title;    
            // A null step is replaced by an empty placeholder step with no tools, so Step is never
            // null afterwards.
            Step =step ?? new Step(new XMLStep() {Tools = new List<XMLTool>() }, new Breadcrumb());

            {
                IsHidden = new Property<bool>(null);
                var propertySource = new PropertyOneWaySetter<bool>(Step.IsHidden, IsHidden);
                CanReturn = new Property<bool>(null);
                var propertySource2 = new PropertyOneWaySetter<bool>(Step.CanReturn, CanReturn);
            }

            // Full width is WizardWidth minus 55 and the indent, floored at 100; for WizardWidth
            // 400 a tool row gets 400 - 55 - 15.5 = 329.5.
            FullWidthD = new UIPropertyS<double>(UID("FullWidthD")
                , UIAutoCompute.Get<double, double>(vm.WizardWidth
                , ww => Math.Max(100d, ww - 80d + 25d - NestingLevel() * LevelShift)));

            // Shrunk width subtracts 80 instead, so with WizardWidth 150 a step row computes 70
            // and is raised to the 100 floor.
            ShrunkWidthD = new UIPropertyS<double>(UID("ShrunkWidthD")
                , UIAutoCompute.Get<double, double>(vm.WizardWidth
                      	, ww => Math.Max(100d, ww - 80d - NestingLevel() * LevelShift)));

            ShrunkWidth = new UIPropertyS<GridLength>(UID("ShrunkWidth")
                    , UIAutoCompute.Get<GridLength, double>(ShrunkWidthD, w => new GridLength(w)));

            { // Banner Brushes
                IsExpanded = new UIPropertyS<bool>(UID("IsExpanded")
                    , UIAutoCompute.Get<bool, ToolHistoryItem>(HistoryManager.Instance.CurrentHistoryItem
                        , a =>
                        {
                            // SubItems is locked during the check, so code that edits it under the
                            // same lock cannot interleave with Contains.
                            lock (SubItems)
                            {
                                return ReferenceEquals(this, a) || SubItems.Contains(a);
                            }
                        }));

                // Unlike IsExpanded, selection holds only for this item itself, not for a current
                // item among its children.
                IsSelected = new UIPropertyS<bool>(UID("IsSelected")
                    , UIAutoCompute.Get<bool, ToolHistoryItem>(HistoryManager.Instance.CurrentHistoryItem
                        , a => ReferenceEquals(this, a)));

                SelectionBrush = new UIPropertyC<string>(UID("SelectionBrush")
                    , UIAutoCompute.Get<string, bool>(IsExpanded, s => s ? "SystemAccentColor" : "SystemControlForegroundBaseHighBrush"), false);
            }
        }

        public string Icon => _icon;

        public HistoryObject ConvertToHistoryObject()
        {
            var historyObj = new HistoryObject()
            {
                Title = _title,
                StepDisplayInformation = Step.DisplayInformation.Value,
                BreadcrumbDisplayInformation = Step.Breadcrumb.DisplayInformation.Value,
                TimestampUTC = TimestampUTC.Value
            };

            // Step rows record only isStep; tool rows also carry Id, file index and snapshot flag;
            // a subclass matching neither keeps HistoryObject's defaults for these fields.
            switch (this)
            {
                case StepHistoryItem h:
                    historyObj.isStep = true;

                    break;

                case ToolHistoryItem h:
                    historyObj.isStep = false;
                    historyObj.Id = h.Id;
                    historyObj.FileIndex = h.HistoryFileIndex;
                    historyObj.IsSnapShot = h.IsSnapShot;
                    break;
            }

            return historyObj;
        }

        public readonly Property<bool> IsHidden;

        public readonly Property<bool> CanReturn;

        /// <summary>
        /// Set once, in UTC, when the item is created.
        /// </summary>
        public readonly Property<DateTime> TimestampUTC = new Property<DateTime>(DateTime.UtcNow);
        public const double LevelShift = 15.5;

        public readonly UIPropertyS<double> FullWidthD;
        public readonly UIPropertyS<double> ShrunkWidthD;
        public readonly UIPropertyS<GridLength> ShrunkWidth;

        public UIPropertyS<bool> IsExpanded { get; }
        public UIPropertyS<bool> IsSelected { get; } 

        /// <summary>
        /// Tool rows are indented one level by LevelShift; every other row sits at level zero.
        /// </summary>
        private int NestingLevel() => this is ToolHistoryItem ? 1 : 0;
    }
}
