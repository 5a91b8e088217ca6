namespace BrataNex.Gui
{
    public class Doit
    {

        /// <summary>
        /// Shows the Wait form, runs its whole loop, and hides it. The form is never disposed.
        /// </summary>
        public void loop()
        {

            Wait w = new Wait();
            w.Show();
            w.loop();
            w.Hide();
        }

    
    }
}
