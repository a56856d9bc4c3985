using Microsoft.UI.Xaml;
using Dental.Utils.MVVM.ManagedProperties;
using System.Collections.Generic;

namespace Dental.CAD.ViewModels.PrSt
{
    /// <summary>
    /// How a licensed feature stands against the designs limit.
    /// </summary>
    public enum EDesignsLimit
    {
        Licensed,
        NotLicensed
    }

    /// <summary>
    /// Licence checks of the print setup, one state per feature. A feature counts as not licensed
    /// until a check grants it.
    /// </summary>
    public static class ELCB
    {
        public static EDesignsLimit SendCAM { get; internal set; } = EDesignsLimit.NotLicensed;
    }

    /// <summary>
    /// The problems one panel of the print setup lists; the panel shows while any is listed.
    /// </summary>
    public class ProblemsQP<T>
    {
        public readonly List<T> Problems = new();
        public int Count => Problems.Count;
        public Visibility Visibility => Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    public partial class PSSetupControl
    {
        public readonly Property<ProblemsQP<EDesignsLimit>> DesignsLimitQP = new(new ProblemsQP<EDesignsLimit>());
        /// <summary>
        /// The designs-limit problems that may be skipped.
        /// </summary>
        public readonly Property<ProblemsQP<EDesignsLimit>> IgnorableProblemsQP = new(new ProblemsQP<EDesignsLimit>());
        public readonly Property<ProblemsQP<EDesignsLimit>> LicenseProblemsQP = new(new ProblemsQP<EDesignsLimit>());
    }
}
