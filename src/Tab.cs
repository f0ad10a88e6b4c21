/*
 * Plain record of a shared tab: notes, name, key, contributor, rating and device.
 */
using System;

public class Tab{

	public int tab_id;
	public DateTime tab_date;
	public string tab_data;
	public string tab_name;
	public string tab_contributer;
	public string tab_key;
	public float tab_rating;
	public int tab_raters;
	public string device_id;
}
