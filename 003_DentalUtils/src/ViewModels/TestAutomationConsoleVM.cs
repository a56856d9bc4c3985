/*
 * Builds the view model for a test automation console on top of the shared ChangesCapture
 * instance: resource icons are looked up once, and the bound properties pick between them as the
 * capture state changes. Three flags derived from the capture flag and the event count decide
 * which commands are enabled: play and save need a finished recording, load needs an empty idle
 * recorder, and clear needs any events. The commands only forward to ChangesCapture methods.
 */
using Dental.Utils.MVVM.ManagedProperties;
using Dental.Utils.MVVM.RelayCommands;
using Dental.Utils.TestAutomation;
using System;

namespace Dental.Utils.ViewModels {
    public class TestAutomationConsoleVM : MVVM.ViewModelBase {

        public readonly UIPropertyS<bool> Recording;
        public readonly UIPropertyS<bool> Collapsed;
        public readonly UIPropertyC<string> CollapseButtonIcon;
        public readonly UIPropertyC<string> RecordButtonIcon;

        public IRelayCommand PlayCmd { get; }
        public readonly UIPropertyC<string> CollectedEvents;
        public readonly UIPropertyC<string> PlayButtonIcon;

        public readonly UIPropertyC<string> StatusIcon;
        public readonly UIPropertyC<string> StatusHelp;

        public IRelayCommand LoadCmd {  get; }
        public IRelayCommand SaveCmd { get; }
        public IRelayCommand ClearCmd { get; }
        public readonly UIPropertyN<double> Progress;

        public TestAutomationConsoleVM() {
            string iconUp = Resources.GetResource("TA_Up");
            string iconDown = Resources.GetResource("TA_Down");
            string iconPlay = Resources.GetResource("TA_Play");
            string iconStart = Resources.GetResource("TA_Start");
            string iconStop = Resources.GetResource("TA_Stop");
            string iconGood = Resources.GetResource("TA_Good");
            string iconBad = Resources.GetResource("TA_Bad");

            var cc = ChangesCapture.Instance;

            // True only when capture is off and events exist; for example, capture false with 3
            // events gives true, while capture true with 3 events gives false. It gates PlayCmd
            // and SaveCmd.
            var hasFinishedRecording = new Property<bool>(AutoCompute.Get(cc.Capture, cc.NumEvents, ComputeHasFinishedRecording)) {
                IsTestAutomationFramework = true
            };

            // Ignores the capture flag, so ClearCmd is enabled as soon as one event exists, even
            // while still capturing.
            var hasRecording = new Property<bool>(AutoCompute.Get(cc.NumEvents, ComputeHasRecording)) {
                IsTestAutomationFramework = true
            };

            // Gates LoadCmd, so loading is allowed only when capture is off and the event count is
            // exactly 0.
            var hasNoRecording = new Property<bool>(AutoCompute.Get(cc.Capture, cc.NumEvents, ComputeHasNoRecording)) {
                IsTestAutomationFramework = true
            };

            Recording = new UIPropertyS<bool>(UID(nameof(Recording))) {
                IsTestAutomationFramework = true
            };

            // Ties the Recording UI property to cc.Capture; the setter object is not kept in any
            // field.
            new PropertyTwoWaySetter<bool>(cc.Capture, Recording);

            Collapsed = new UIPropertyS<bool>(UID(nameof(Collapsed))) {
                IsTestAutomationFramework = true
            };

            CollectedEvents = new UIPropertyC<string>(UID(nameof(CollectedEvents)), UIAutoCompute.Get(cc.NumEvents, ComputeCollectedEvents)) {
                IsTestAutomationFramework = true
            };

            // Shows the down icon while collapsed and the up icon otherwise.
            CollapseButtonIcon = new UIPropertyC<string>(UID(nameof(CollapseButtonIcon)), UIAutoCompute.Get(Collapsed, (bool collapsed) => {
                return collapsed ? iconDown : iconUp;
            })) {
                IsTestAutomationFramework = true
            };

            // The button shows stop while capturing and start when idle.
            RecordButtonIcon = new UIPropertyC<string>(UID(nameof(RecordButtonIcon)), UIAutoCompute.Get(Recording, (bool recording) => {
                return recording ? iconStop : iconStart;
            })) {
                IsTestAutomationFramework = true
            };

            // Play runs cc.TestAsync and uses the same enabling flag as save.
            PlayCmd = new AsyncRelayCommand(RCCA(nameof(PlayCmd)), new AsyncRelayCommand.CA(true, hasFinishedRecording), () => cc.TestAsync());

            // Has no compute source, so it keeps the play icon given as its default.
            PlayButtonIcon = new UIPropertyC<string>(UID(nameof(PlayButtonIcon)), new UIPropertyCA<string>(defaultValue: iconPlay)) {
                IsTestAutomationFramework = true
            };

            StatusHelp = new UIPropertyC<string>(UID(nameof(StatusHelp)), UIAutoCompute.Get(cc.ReplayLog, ComputeStatusHelp)) {
                IsTestAutomationFramework = true
            };

            // The good icon shows only while cc.HasErrorOrWarning is false.
            StatusIcon = new UIPropertyC<string>(UID(nameof(StatusIcon)), UIAutoCompute.Get(cc.HasErrorOrWarning, (bool hasErrorOrWarning) => {
                return !hasErrorOrWarning ? iconGood : iconBad;
            })) {
                IsTestAutomationFramework = true
            };

            LoadCmd = new AsyncRelayCommand(RCCA(nameof(LoadCmd)), new AsyncRelayCommand.CA(true, hasNoRecording), () => cc.LoadAsync());

            SaveCmd = new AsyncRelayCommand(RCCA(nameof(SaveCmd)), new AsyncRelayCommand.CA(true, hasFinishedRecording), () => cc.SaveAsync());

            ClearCmd = new RelayCommand(RCCA(nameof(ClearCmd)), new RelayCommand.CA(true, hasRecording), () => cc.Clear());

            // Turns the capture fraction into a percentage; for example, 0.25 gives 25. A null
            // progress stays null through the lifted multiplication.
            Progress = new UIPropertyN<double>(UID(nameof(Progress)), UIAutoCompute.Get(cc.Progress, (float? p) => {
                return p * 100d;
            }));


            // These local functions are declared after the code that uses them, which C# allows
            // because local functions are in scope for the whole constructor body.
            string ComputeCollectedEvents(int numEvents) {
                return Resources.GetString("TestAutomation_CollectedEvents_Format", numEvents);
            }

            bool ComputeHasFinishedRecording(bool recording, int numEvents) {
                return !recording && numEvents > 0;
            }

            bool ComputeHasRecording(int numEvents) {
                return numEvents > 0;
            }

            bool ComputeHasNoRecording(bool recording, int numEvents) {
                return !recording && numEvents == 0;
            }

            string? ComputeStatusHelp(string? replayLog) {
                // An empty log becomes null, so StatusHelp never holds an empty string.
                return !string.IsNullOrEmpty(replayLog) ? replayLog : null;
            }
        }
    }
}
