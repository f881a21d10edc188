using System.Collections.Generic;

namespace Snowstorm.AllalorEngine
{
	//all save and load method must inherits this interface
	public interface SaveLoadMethods
	{
		//save all the data manager from the passed list in the file defined in parameter
		void SaveToFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);
		
		//save only the data manager with the id past in the file defined in parameter
		void SavePartialToFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);
		
		//load the data manager from the passed list from the file defined in parameter
		void LoadFromFile(string a_Path, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);
		
		//load only the data manager with the id passed from the file defined in parameter
		void LoadPartialFromFile(string a_Path, string a_ManagerId, List<SaveMethodGlobal.RegisteredDataFile> a_RegsData);
	}
}
