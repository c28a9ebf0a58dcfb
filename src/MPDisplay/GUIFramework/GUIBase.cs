/*
 * Loads a XAML skin and binds it to server messages by the Tag of each element. The constructor
 * parses the skin, then walks the logical tree once. It collects tagged TextBlocks and ListBoxes
 * and wires tagged Buttons to GUIBaseMessageCallback. PropertyList then holds one valueless
 * MPProperty for each distinct "#" TextBlock tag. The On...Received methods are called from the
 * server's threads; they queue their work on the control's dispatcher through Apply and match each
 * message's tag against the collected elements. If loading throws, the error is logged and
 * IsGUILoaded stays false.
 */
namespace MPDisplay.GUIFramework {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using global::MPDisplay.API;
    using global::MPDisplay.Utils;

    /// <summary>
    /// Shows the skin dataFolder + Skin\Skin.xaml. TextBlocks and ListBoxes whose Tag names a
    /// property ("#Title") show what the server pushes; Buttons whose Tag names an action send it.
    /// </summary>
    public class GUIBase : ContentControl {
        private MPD2_Log log;
        private List<TextBlock> textBlocks = new List<TextBlock>();
        private List<ListBox> listBoxes = new List<ListBox>();

        public static event GUIExceptionEvent OnGUIBaseGUIExceptionEvent;

        public event GUIMessageEvent GUIBaseMessageCallback;

        public bool IsGUILoaded { get; private set; }

        public List<MPProperty> PropertyList { get; private set; }

        public GUIBase(string dataFolder, MPD2_Log log) {
            this.log = log;
            this.PropertyList = new List<MPProperty>();
            try {
                // dataFolder is joined by plain concatenation, so it must end with a separator:
                // "Data\" gives "Data\Skin\Skin.xaml".
                using(FileStream stream = File.OpenRead(dataFolder + @"Skin\Skin.xaml")) {
                    this.Content = XamlReader.Load(stream);
                }
                // A skin whose root is not a DependencyObject fails this cast and is caught as a
                // load failure.
                this.FindTaggedElements((DependencyObject)this.Content);
                this.IsGUILoaded = true;
            } catch(Exception ex) {
                this.log.Error("[MPDisplay++] - [GUIBase()] - Failed To Load Skin From '" + dataFolder + "'" + Environment.NewLine + ex.ToString());
            }
        }

        private void FindTaggedElements(DependencyObject element) {
            FrameworkElement tagged = element as FrameworkElement;
            // Only string tags count. An element whose Tag is some other object, or that is not a
            // FrameworkElement, is skipped, but its children are still searched.
            string tag = tagged == null ? null : tagged.Tag as string;
            if(!string.IsNullOrEmpty(tag)) {
                // A TextBlock needs a "#" tag, while ListBoxes and Buttons accept any non-empty
                // tag. A TextBlock without "#" falls through to branches it cannot match, so it is
                // ignored.
                if(element is TextBlock && tag.StartsWith("#")) {
                    this.textBlocks.Add((TextBlock)element);
                    // Several TextBlocks may share one tag: each one is kept for updating, but the
                    // tag enters PropertyList only once.
                    if(!this.PropertyList.Exists(p => p.Tag == tag)) {
                        this.PropertyList.Add(new MPProperty() { Tag = tag });
                    }
                } else if(element is ListBox) {
                    this.listBoxes.Add((ListBox)element);
                } else if(element is Button) {
                    ((Button)element).Click += delegate {
                        if(this.GUIBaseMessageCallback != null) {
                            this.GUIBaseMessageCallback(this, new MPMessage() { Action = tag });
                        }
                    };
                }
            }
            // Recurses over the logical tree, which holds the elements written in the XAML but not
            // those a template generates.
            foreach(object child in LogicalTreeHelper.GetChildren(element)) {
                if(child is DependencyObject) {
                    this.FindTaggedElements((DependencyObject)child);
                }
            }
        }

        public void OnPropertyReceived(MPProperty property) {
            this.Apply("OnPropertyReceived", delegate {
                this.SetProperty(property);
            });
        }

        public void OnListMessageReceived(MPGUIList list) {
            this.Apply("OnListMessageReceived", delegate {
                foreach(ListBox listBox in this.listBoxes) {
                    if((string)listBox.Tag == list.Tag) {
                        // Each matching ListBox gets its own copy of the items. A null Items list
                        // throws here, and Apply catches and reports it.
                        listBox.ItemsSource = new List<string>(list.Items);
                    }
                }
            });
        }

        public void OnMultiMessageReceived(MPMultiMessage message) {
            this.Apply("OnMultiMessageReceived", delegate {
                // Properties are applied in order, so a tag that appears twice ends with its last
                // value. A null Properties list throws and is reported by Apply.
                foreach(MPProperty property in message.Properties) {
                    this.SetProperty(property);
                }
            });
        }

        private void SetProperty(MPProperty property) {
            foreach(TextBlock textBlock in this.textBlocks) {
                // A tag that no TextBlock registered changes nothing.
                if((string)textBlock.Tag == property.Tag) {
                    textBlock.Text = property.Value;
                }
            }
        }

        /// <summary>
        /// Messages arrive on the server's threads: they are applied on the dispatcher, and a
        /// failure is logged and reported through OnGUIBaseGUIExceptionEvent.
        /// </summary>
        private void Apply(string name, Action apply) {
            // BeginInvoke returns at once, so the server's thread never waits for the UI; queued
            // messages are applied in the order they were queued.
            this.Dispatcher.BeginInvoke(new Action(delegate {
                try {
                    apply();
                } catch(Exception ex) {
                    this.log.Error("[MPDisplay++] - [" + name + "()] - Failed To Apply Message From MPDisplay Server" + Environment.NewLine + ex.ToString());
                    if(OnGUIBaseGUIExceptionEvent != null) {
                        // The event is static, so its handlers see failures from every GUIBase
                        // instance, with the failing control as sender.
                        OnGUIBaseGUIExceptionEvent(this);
                    }
                }
            }));
        }
    }
}
