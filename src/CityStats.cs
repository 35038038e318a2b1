/*
 * Holds a city's running totals (population, money, resources, waste) and its calendar position as
 * public fields. Each field has a getter and a setter that only read or write it, with no
 * validation, derived values or rules between fields, so callers may store any value, including
 * negatives.
 */
using System;

/// <summary>
/// Marked serializable so the whole object, with its public fields, can be saved and restored as
/// one snapshot.
/// </summary>
[Serializable]
public class CityStats {
    public long population;  
	public long money;  
	public long day; 
	public int tech;
	/// <summary>
	/// These explicit zero initialisers give the same values the other numeric fields get by
	/// default.
	/// </summary>
	public long food = 0;
	public long jobs = 0;
	public long goods = 0;
	public long ore = 0;
	public long steel = 0;
	public long coal = 0;
	public long waste = 0;
	public int year;
	public int month;
	
	/// <summary>
	/// Does nothing, so every counter and every date field starts at zero.
	/// </summary>
	public CityStats() {
	}
	
	public int getYear() {
		return year;
	}
	
	public void setYear(int year) {
		this.year = year;
	}
	
	public int getMonth() {
		return month;
	}
	
	public void setMonth(int month) {
		this.month = month;
	}
	
	public long getPopulation() {
    	return population;
	}
	
	public void setPopulation(long population) {
		this.population = population;
	}
	
	public long getMoney() {
		return money;
	}
	
	public void setMoney(long money) {
		this.money = money;
	}
	
	public long getDay() {
		return day;
	}
	
	public void setDay(long day) {
		this.day = day;
	}
	
	public int getTech() {
		return tech;
	}
	
	public void setTech(int tech) {
		this.tech = tech;
	}
	
	public long getFood() {
		return food;
	}
	
	public void setFood(long food) {
		this.food = food;
	}
	
	public long getJobs() {
		return jobs;
	}
	
	public void setJobs(long jobs) {
		this.jobs = jobs;
	}
	
	public long getGoods() {
		return goods;
	}
	
	public void setGoods(long goods) {
		this.goods = goods;
	}
	
	public long getOre() {
		return ore;
	}
	
	public void setOre(long ore) {
		this.ore = ore;
	}
	
	public long getSteel() {
		return steel;
	}
	
	public void setSteel(long steel) {
		this.steel = steel;
	}
	
	public long getCoal() {
		return coal;
	}
	
	public void setCoal(long coal) {
		this.coal = coal;
	}
	
	public long getWaste() {
		return waste;
	}
	
	public void setWaste(long waste) {
		this.waste = waste;
	}
}
