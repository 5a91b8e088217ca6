namespace BrataNex.Gui
{
    public class Doit
    {

        /// <summary>
        /// Shows the Wait form, runs its whole loop, then hides and disposes it.
        /// </summary>
        public void loop()
        {

            Wait w = new Wait();
            w.Show();
            w.loop();
            w.Hide();
            w.Dispose();
        }

    
    }
}
