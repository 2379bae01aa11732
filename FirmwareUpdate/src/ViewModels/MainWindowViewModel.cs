/*
 * Reads "--key value" pairs from the command line, chooses a product and firmware file, and runs a
 * firmware update for the Z490 board. The constructor parses the arguments and sets the first
 * message and button states. Start initializes the controller singletons, attaches the progress
 * handler and retries the update on a worker task. Close starts ELeetX.exe after a success and
 * shuts the application down. Both commands recheck whether they can run when IsStartEnable or
 * IsCloseEnable changes.
 */
using W999Lib.Hardware.MCU;
using W999Lib.Models;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;

namespace FirmwareUpdate.ViewModels
{
    public class MainWindowViewModel : BindableBase
  {
    private enum Product
    {
      Z10_RGB,
      Z20_RGB,
      Z5_RGB,
      X17,
      MB_Z490,
      UNKNOWN
    }
    /// <summary>
    /// Option names with "--" removed map to the argument that follows them; "product" and
    /// "fullname" are the keys read.
    /// </summary>
    private Dictionary<string, string> arguments = new Dictionary<string, string>();
    private Product                    _product;
    private bool                       _success;
    private string _message;
    public string Message {
      get { return _message; }
      set { SetProperty(ref _message, value); }
    }
        /// <summary>
        /// Holds Int32.MaxValue until the constructor finds the file and sets the real range.
        /// </summary>
        private int _updateMax = Int32.MaxValue;
        public int UpdateMax {
      get { return _updateMax; }
      set { SetProperty(ref _updateMax, value); }
    }
    private int _updateValue;
    public int UpdateValue {
      get { return _updateValue; }
      set { SetProperty(ref _updateValue, value); }
    }
    private bool _isStartEnable;
    public bool IsStartEnable {
      get { return _isStartEnable; }
      set { SetProperty(ref _isStartEnable, value); }
    }
    private bool _isCloseEnable;
    public bool IsCloseEnable {
      get { return _isCloseEnable;  }
      set { SetProperty(ref _isCloseEnable, value); }
    }
    private               IEventAggregator _eventAggregator;
    private               ELeetXCtrl       _eLeetXCtrl;
    private               Z490Mcu          _z490Mcu;

    public DelegateCommand CmdStart { get; set; }
    private async void Start() {
      switch (_product) {
        case Product.MB_Z490:
          // _z490Mcu is assigned only if the controller initialized, and the progress handler is
          // attached only if the MCU also reports that it initialized.
          _eLeetXCtrl = ELeetXCtrl.Instance;
          await _eLeetXCtrl.InitializeAsync(_eventAggregator);
          if (_eLeetXCtrl.IsInitialized) {
            _z490Mcu = Z490Mcu.Instance;
            if (_z490Mcu.IsInitialized) {
              _z490Mcu.FirmwareUpdating += FirmwareUpdating;
            }
          }
          break;
      }
      UpdateValue = 0;
      Message = "Firmware is updating.\r\n" +
                "*DO NOT TURN OFF WHILE UPDATE IS IN PROGRESS*";
      _success = false;
      IsStartEnable = false;
      IsCloseEnable = false;
      // Makes up to ten attempts and stops at the first one that returns SUCCESS; each attempt
      // runs on the thread pool, so the window keeps responding.
      for (int retry = 0; retry < 10; retry++) {
        await System.Threading.Tasks.Task.Run(() => {
          switch(_product) {
            case Product.MB_Z490:
              if(_z490Mcu != null) {
                _success = _z490Mcu.UpdateFirmware(arguments["fullname"]) == StatusCode.SUCCESS;
              }  
              break;
          }
        });
        if (_success) {
          break;
        } else {
          // After a failed attempt, progress shows ten times the retry index before a 500 ms
          // pause, so the third failure (retry 2) sets it to 20.
          UpdateValue = retry * 10;
          await System.Threading.Tasks.Task.Delay(500);
        }
      }
      // Close is always enabled again at the end, but Start is re-enabled only after every attempt
      // has failed.
      if (_success) {
        Message = "Firmware update finished.\r\n" +
                  "Click Close to return ELEET X1.";
      } else {
        Message = "Firmware update failed.\r\n" +
                  "Click Start to try again.";
        IsStartEnable = true;
      }
      IsCloseEnable = true;
    }
    /// <summary>
    /// Checks again that the file exists each time it is evaluated, so a file that was deleted
    /// after startup blocks Start.
    /// </summary>
    private bool CanStart() {
      return (_product           != Product.UNKNOWN && 
              arguments.ContainsKey("fullname")  &&
              File.Exists(arguments["fullname"]) &&
              IsStartEnable);
    }

    public DelegateCommand CmdClose { get; set; }
    private void Close() {
      if (_success) {
        Process.Start("ELeetX.exe");
      }
      Application.Current.Shutdown();
    }
    private bool CanClose() {
      return IsCloseEnable;
    }

    public MainWindowViewModel(IEventAggregator ea) {
      _eventAggregator = ea;
      string[] cmdLineArgs = Environment.GetCommandLineArgs();
      // Pairs argument 1 with 2, 3 with 4, and so on; a final unpaired argument is ignored, and a
      // repeated key makes Add throw. For example, "--product Z490 --fullname fw.bin" yields
      // product=Z490 and fullname=fw.bin.
      for (int i = 1; i + 1 < cmdLineArgs.Length; i += 2) {
        string key   = cmdLineArgs[i].Replace("--", "");
        arguments.Add(key, cmdLineArgs[i + 1]);
      }
      if (arguments.ContainsKey("product")) {
        switch (arguments["product"]) {
          case "Z490":
            _product = Product.MB_Z490;
            break;
          default:
            _product = Product.UNKNOWN;
            break;
        }
        if (arguments.ContainsKey("fullname")) {
          if(File.Exists(arguments["fullname"])) {
            Message = "ELEET X1 detects that your firmware needs to be updated.\r\n" +
                      "Click Start to start the process.\r\n" +
                      "*DO NOT TURN OFF WHILE UPDATE IS IN PROGRESS*";
            IsStartEnable = true;
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(arguments["fullname"]);
            // The range is the file size divided by 32, so a 65536-byte file gives 2048.
            UpdateMax = (int)(fileInfo.Length / 32);
          } else {
            Message = arguments["fullname"] + " not found.\r\n" +
                      "Please check again.";
          }
        } else {
          Message = "File not found.\r\n" +
                    "Please check again.";
        }
      } else {
        Message   = "Product not found.\r\n" +
                    "Please check again.";
        _product  = Product.UNKNOWN;
      }
      // Close is enabled even when the arguments are bad, so the window can always be exited.
      IsCloseEnable = true;
      CmdStart      = new DelegateCommand(Start,    CanStart).ObservesProperty(() => IsStartEnable);
      CmdClose      = new DelegateCommand(Close,    CanClose).ObservesProperty(() => IsCloseEnable);
    }
    /// <summary>
    /// Copies the progress value the MCU reports into UpdateValue, which runs up to UpdateMax.
    /// </summary>
    private void FirmwareUpdating(object sender, int e) {
      UpdateValue = e;
    }
  }
}
