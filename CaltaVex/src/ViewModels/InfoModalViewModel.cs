/*
 * Backs a simple information dialog with a title, a message, the shared application icon and an Ok
 * action that closes it. The two-argument constructor is the one that fills in real content; the
 * parameterless one sets only the window caption at run time and adds sample text when shown in a
 * designer. Both constructors take the caption from Config.GetWindowCaption, and Title and Message
 * notify the view whenever they are assigned.
 */
using System.Windows.Media;
using Caliburn.Micro;

namespace CaltaVex.ViewModels
{
    public class InfoModalViewModel : Screen
    {
        private string _title;
        private string _message;

        /// <summary>
        /// Read straight from AppBootstrapper on each access, so every dialog shows the same image
        /// and no change notification is raised for it.
        /// </summary>
        public ImageSource Icon
        {
            get { return AppBootstrapper.Icon; }
        }

        public string Title
        {
            get { return _title; }
            // Notifies on every assignment, even when the value is unchanged.
            set
            {
                _title = value; 
                
                NotifyOfPropertyChange(()=>Title);
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;

                NotifyOfPropertyChange(()=>Message);
            }
        }

        public InfoModalViewModel()
        {
            DisplayName = Config.GetWindowCaption();
                

            // At run time construction ends here, leaving Title and Message null until set; the
            // text below is only for previewing the layout in a designer.
            if (!Execute.InDesignMode) return;

            Title = "Files uploaded";
            // A long multi-paragraph text, so the designer preview shows the dialog with a long
            // message.
            Message = @"
@sampleuser1

Ad leggings keytar, brunch id art party dolor labore. Pitchfork yr enim lo-fi before they sold out qui. Tumblr farm-to-table bicycle rights whatever. Anim keffiyeh carles cardigan. Velit seitan mcsweeney's photo booth 3 wolf moon irure. Cosby sweater lomo jean shorts, williamsburg hoodie minim qui you probably haven't heard of them et cardigan trust fund culpa biodiesel wes anderson aesthetic. Nihil tattooed accusamus, cred irony biodiesel keffiyeh artisan ullamco consequat.

@sampleuser2

Veniam marfa mustache skateboard, adipisicing fugiat velit pitchfork beard. Freegan beard aliqua cupidatat mcsweeney's vero. Cupidatat four loko nisi, ea helvetica nulla carles. Tattooed cosby sweater food truck, mcsweeney's quis non freegan vinyl. Lo-fi wes anderson +1 sartorial. Carles non aesthetic exercitation quis gentrify. Brooklyn adipisicing craft beer vice keytar deserunt.

one

Occaecat commodo aliqua delectus. Fap craft beer deserunt skateboard ea. Lomo bicycle rights adipisicing banh mi, velit ea sunt next level locavore single-origin coffee in magna veniam. High life id vinyl, echo park consequat quis aliquip banh mi pitchfork. Vero VHS est adipisicing. Consectetur nisi DIY minim messenger bag. Cred ex in, sustainable delectus consectetur fanny pack iphone.

two

In incididunt echo park, officia deserunt mcsweeney's proident master cleanse thundercats sapiente veniam. Excepteur VHS elit, proident shoreditch +1 biodiesel laborum craft beer. Single-origin coffee wayfarers irure four loko, cupidatat terry richardson master cleanse. Assumenda you probably haven't heard of them art party fanny pack, tattooed nulla cardigan tempor ad. Proident wolf nesciunt sartorial keffiyeh eu banh mi sustainable. Elit wolf voluptate, lo-fi ea portland before they sold out four loko. Locavore enim nostrud mlkshk brooklyn nesciunt.

three

Ad leggings keytar, brunch id art party dolor labore. Pitchfork yr enim lo-fi before they sold out qui. Tumblr farm-to-table bicycle rights whatever. Anim keffiyeh carles cardigan. Velit seitan mcsweeney's photo booth 3 wolf moon irure. Cosby sweater lomo jean shorts, williamsburg hoodie minim qui you probably haven't heard of them et cardigan trust fund culpa biodiesel wes anderson aesthetic. Nihil tattooed accusamus, cred irony biodiesel keffiyeh artisan ullamco consequat.

Keytar twee blog, culpa messenger bag marfa whatever delectus food truck. Sapiente synth id assumenda. Locavore sed helvetica cliche irony, thundercats you probably haven't heard of them consequat hoodie gluten-free lo-fi fap aliquip. Labore elit placeat before they sold out, terry richardson proident brunch nesciunt quis cosby sweater pariatur keffiyeh ut helvetica artisan. Cardigan craft beer seitan readymade velit. VHS chambray laboris tempor veniam. Anim mollit minim commodo ullamco thundercats.
";
        }

        /// <summary>
        /// Sets the caption before the content, then assigns both texts through their setters so a
        /// bound view is notified.
        /// </summary>
        public InfoModalViewModel(string title, string message)
        {
            DisplayName = Config.GetWindowCaption();

            Title = title;
            Message = message;
        }

        public void  Ok()
        {
            // The returned task is not awaited, so Ok returns at once and whether the close
            // succeeded is not observed here.
            TryCloseAsync();
        }

    }
}
