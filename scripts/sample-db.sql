-- The sample report database: a few customers, employees, products and their orders.
create table customers (customer_id varchar(5) primary key, company_name varchar(40) not null, contact_name varchar(30), city varchar(15), country varchar(15));
create table employees (employee_id smallint primary key, last_name varchar(20) not null, first_name varchar(10) not null, title varchar(30), city varchar(15));
create table products (product_id smallint primary key, product_name varchar(40) not null, unit_price real, units_in_stock smallint, discontinued integer not null default 0);
create table orders (order_id smallint primary key, customer_id varchar(5) references customers, employee_id smallint references employees, order_date date, ship_city varchar(15), ship_country varchar(15), freight real);
create table order_details (order_id smallint references orders, product_id smallint references products, unit_price real not null, quantity smallint not null, discount real not null default 0, primary key (order_id, product_id));

insert into customers values
 ('ALFKI', 'Alfreds Futterkiste', 'Maria Anders', 'Berlin', 'Germany'),
 ('ANATR', 'Ana Trujillo Emparedados', 'Ana Trujillo', 'Mexico City', 'Mexico'),
 ('BERGS', 'Berglunds snabbkop', 'Christina Berglund', 'Lulea', 'Sweden'),
 ('BONAP', 'Bon app''', 'Laurence Lebihan', 'Marseille', 'France'),
 ('ERNSH', 'Ernst Handel', 'Roland Mendel', 'Graz', 'Austria'),
 ('FRANK', 'Frankenversand', 'Peter Franken', 'Munich', 'Germany'),
 ('HANAR', 'Hanari Carnes', 'Mario Pontes', 'Rio de Janeiro', 'Brazil'),
 ('QUICK', 'QUICK-Stop', 'Horst Kloss', 'Cunewalde', 'Germany');

insert into employees values
 (1, 'Davolio', 'Nancy', 'Sales Representative', 'Seattle'),
 (2, 'Fuller', 'Andrew', 'Vice President, Sales', 'Tacoma'),
 (3, 'Leverling', 'Janet', 'Sales Representative', 'Kirkland'),
 (4, 'Peacock', 'Margaret', 'Sales Representative', 'Redmond'),
 (5, 'Buchanan', 'Steven', 'Sales Manager', 'London');

insert into products values
 (1, 'Chai', 18, 39, 0), (2, 'Chang', 19, 17, 0), (3, 'Aniseed Syrup', 10, 13, 0),
 (4, 'Chef Anton''s Cajun Seasoning', 22, 53, 0), (5, 'Grandma''s Boysenberry Spread', 25, 120, 0),
 (6, 'Northwoods Cranberry Sauce', 40, 6, 0), (7, 'Ikura', 31, 31, 0), (8, 'Queso Cabrales', 21, 22, 0);

insert into orders
select 10248 + n, (array['ALFKI','ANATR','BERGS','BONAP','ERNSH','FRANK','HANAR','QUICK'])[1 + n % 8], 1 + n % 5,
       date '2024-01-02' + n * 3, (array['Berlin','Mexico City','Lulea','Marseille','Graz','Munich','Rio de Janeiro','Cunewalde'])[1 + n % 8],
       (array['Germany','Mexico','Sweden','France','Austria','Germany','Brazil','Germany'])[1 + n % 8], round((5 + (n * 7.3) % 90)::numeric, 2)
from generate_series(0, 39) as n;

insert into order_details
select o.order_id, p.product_id, p.unit_price, 1 + (o.order_id + p.product_id) % 20, case when o.order_id % 4 = 0 then 0.05 else 0 end
from orders o join products p on (o.order_id + p.product_id) % 3 = 0;
