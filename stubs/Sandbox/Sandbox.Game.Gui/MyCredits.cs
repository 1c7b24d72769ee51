// Stand-in for the engine's Sandbox.Game.Gui: the credits, departments of people and notices kept as data.
using System.Collections.Generic;
using System.Text;

namespace Sandbox.Game.Gui
{
    public class MyCredits
    {
        public readonly List<MyCreditsDepartment> Departments = new List<MyCreditsDepartment>();
        public readonly List<MyCreditsNotice> CreditNotices = new List<MyCreditsNotice>();
    }

    public class MyCreditsDepartment
    {
        public readonly string Name;
        public readonly List<MyCreditsSubDepartment> SubDepartments;

        public MyCreditsDepartment(string name, List<MyCreditsSubDepartment> subDepartments = null)
        {
            Name = name;
            SubDepartments = subDepartments ?? new List<MyCreditsSubDepartment>();
        }
    }

    public class MyCreditsSubDepartment
    {
        public readonly string Name;
        public List<MyCreditsPerson> Persons;

        public MyCreditsSubDepartment(string name) => Name = name;
    }

    public class MyCreditsPerson
    {
        public readonly string Name;

        public MyCreditsPerson(string name) => Name = name;
    }

    public class MyCreditsNotice
    {
        public string LogoTexture;
        public float LogoScale = 1f;
        public readonly List<StringBuilder> CreditNoticeLines = new List<StringBuilder>();
    }
}
