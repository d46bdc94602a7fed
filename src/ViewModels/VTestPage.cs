/*
 * Demo page view model that keeps an in-memory list of generated enrollments and shows one page at
 * a time. Add and delete commands change the end of that list, keep Total equal to its count, and
 * call ShowData. ShowData sorts by numeric id, applies the current skip and page size, and
 * replaces UserData. Page-change events set skip and size before showing data, a loading command
 * runs a simulated import, and string messages open a confirmation box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Callator.Huiwu.Commands;
using Callator.Huiwu.Controls;
using Callator.Huiwu.Core.Dtos;
using Callator.Huiwu.Core.Helper;
using Callator.Huiwu.Views.Pages;

namespace Callator.Huiwu.ViewModels
{
    public class VTestPage : VBase
    {
        public VTestPage()
        {
            LoadingCommand = new RelayCommand(() =>
            {
                KLoading.Show(ToDoOper, "正在导入...");

                // Reports 100 steps, passing i + 1 so that the last iteration reports 100, with a
                // note attached at a few indices.
                KProcess.Start(t =>
                {
                    int cnt = 100;  //数量级
                    for (int i = 0; i < cnt; i++)
                    {
                        Thread.Sleep(RandomHelper.Random().Next(30, 100));
                        string note = null;
                        if (i == 5) note = "kdls";
                        else if (i == 22) note = "会议信息";
                        else if (i == 36) note = "用户信息";
                        else if (i == 52) note = "其他信息";
                        else if (i == 99) note = "同步完成";

                        t.Change(i + 1, note); //变化 当前进度  备注   正在做什么事情
                    }
                }, "准备同步...");
            });


            _userSource = new List<EnrollShowDto>();
            // Ids run from 1 to 325 as strings, in ascending order in the list.
            for (int i = 0; i < 325; i++)
            {
                _userSource.Add(new EnrollShowDto
                {
                    id = (i + 1).ToString(),
                    Extends = new Dictionary<string, string> {{"姓名", $"张{i+1}"}, {"扩展1", $"1列{i+1}"}, {"扩展2", $"2列{i+1}"}}
                });
            }
            Total = _userSource.Count;

            //注册消息类型
            MessengerInstance.Register<string>(this, name => KMessageBox.Confirm("Hello " + name, "确认", "取消"));

            // Enabled only while the list holds fewer than 500 entries; the page jump runs before
            // the entry is added.
            AddUserCommand = new RelayCommand(() =>
            {
                Jump(new BrowserPage(new Uri("http://browser.example/")));


                // Pre-increment makes the new id Count + 1, for example 326 after the initial
                // load. Delete only removes the last element, so the ids stay 1 to Count.
                int index = _userSource.Count;
                _userSource.Add(new EnrollShowDto
                {
                    id = (++index).ToString(),
                    Extends = new Dictionary<string, string> { { "姓名", $"张{index}" }, { "扩展1", $"1列{index}" }, { "扩展2", $"2列{index}" } }
                });
                Total++;

                KMessageBox.Alert("添加成功", null, AlterIcon.Success);
                ShowData();
            }, () => _userSource.Count < 500);


            // Removes the most recently appended entry and is enabled only while the list is
            // non-empty, so RemoveAt never receives -1.
            DeleteUserCommand = new RelayCommand(() =>
            {
                _userSource.RemoveAt(_userSource.Count - 1);
                Total--;
                KMessageBox.Alert("删除成功", null, AlterIcon.Success);
                ShowData();
            }, () => _userSource.Count > 0);


            //切换分页技术
            PageChangeCommand = new RelayCommand<PageChangedEventArgs>(args =>
            {
                // PageIndex is 1-based: page 3 with size 10 gives skip 20, so entries 21 to 30 in
                // descending id order are shown.
                _skip = (args.PageIndex - 1) * args.PageSize;
                _size = args.PageSize;
                ShowData();
            });


            // Fills the first page on construction with skip 0 and size 10.
            ShowData();
        }

        private void ToDoOper()
        {
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Ids are converted to int before sorting because as strings "99" would sort above "325".
        /// With 325 entries, the first page shows ids 325 down to 316. A new collection is assigned
        /// each time so that the setter raises the change notification.
        /// </summary>
        private void ShowData()
        {
            //从原始集合中取出数据  显示数据    进行分页   绑定数据   对原始集合进行绑定
            List<EnrollShowDto> list = _userSource.OrderByDescending(t => t.id.CastTo<int>()).Skip(_skip).Take(_size).ToList();
            UserData = new ObservableCollection<EnrollShowDto>(list);
        }

        //定义变量
        private readonly List<EnrollShowDto> _userSource; //原始数据源集合
        private ObservableCollection<EnrollShowDto> _userData; //当前页显示的数据
        private int _skip;
        private int _total;
        private int _selectedCount;
        private int _size = 10;

        //绑定属性
        public ObservableCollection<EnrollShowDto> UserData
        {
            get => _userData;
            set
            {
                _userData = value;
                OnPropertyChanged(() => UserData);
            }
        }

        #region 统计

        public int Total
        {
            get => _total;
            set
            {
                _total = value;
                OnPropertyChanged(() => Total);
            }
        }

        public int SelectedCount
        {
            get => _selectedCount;
            set
            {
                _selectedCount = value;
                OnPropertyChanged(() => SelectedCount);
            }
        }

        #endregion

        //绑定命令
        public ICommand AddUserCommand { get; }
        public ICommand DeleteUserCommand { get; }
        public ICommand LoadingCommand { get; }
        public ICommand PageChangeCommand { get; }
    }
}
