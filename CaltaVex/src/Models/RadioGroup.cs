/*
 * Bindable group of radio-style items. Each item gets the group as its Parent while it belongs to
 * the group. SetOptions replaces the whole item set. SelectOption marks the given member as
 * selected and every other item as unselected.
 */
using System.Collections;
using System.Collections.Generic;
using Caliburn.Micro;

namespace CaltaVex.Models
{
    public class RadioGroup<TValue> : PropertyChangedBase where TValue : class,IRadioItem<TValue> 
    {
      
        private string _GroupName;
        public IObservableCollection<TValue> Items { get; private set; }
        
        public string GroupName
        {
            get { return _GroupName; }
            set
            {
                _GroupName = value;
                NotifyOfPropertyChange(() => GroupName);
            }
        } 

        public RadioGroup(string groupName)
        {
            GroupName = groupName;
            Items = new BindableCollection<TValue>();
        }


        public void SetOptions(IEnumerable<TValue> values)
        {
            // Old items are detached before the clear so that none of them still points at this
            // group.
            foreach (var x in Items)
            {
               x.Parent = null;
            }
           
            Items.Clear();
            if (values != null)
            {
                Items.AddRange(values);
                foreach (var x in Items)
                {
                    x.Parent = this;
                }
            }
        }


        public void SelectOption(TValue value)
        {
            if (value == null) return;

            // Compares by reference. With items A, B and C, selecting B calls
            // ChangeSelected(false), then (true), then (false). A value that is not in Items
            // leaves every item unselected.
            foreach (var item in Items)
            {
                if (item == value)
                    item.ChangeSelected(true);
                else
                    item.ChangeSelected(false);
            }
        }
    }
}
