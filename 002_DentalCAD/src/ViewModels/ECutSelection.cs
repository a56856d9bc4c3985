/*
 * Declares which cut applies to the view: none, upper or lower.
 */
using Dental.VisLibPP;
using Dental.VisLib;
using Dental.Utils.MVVM.ManagedProperties;
using Dental.CAD.Logic;
using Dental.CAD.Manager;
using Dental.CAD.Messages;
using Dental.Utils.MVVM.RelayCommands;
using Windows.Storage;
using Dental.Utils.Core;
using FenneMex;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Newtonsoft.Json;
using Microsoft.Windows.AppLifecycle;
using System.Windows;

using Microsoft.UI.Dispatching;

namespace Dental.CAD.ViewModels;

/// <summary>
/// Undefined is -1, so the zero default is NoCut, and an unset value can only be detected by
/// comparing against Undefined.
/// </summary>
public enum ECutSelection { Undefined=-1, NoCut, Upper, Lower }
